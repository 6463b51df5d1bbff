// Stand-in for AutoCAD's assembly adwindows: only the members that StartupLoaderHelper calls.
using System.Collections.ObjectModel;

namespace Autodesk.Windows
{
    public class RibbonControl
    {
        public Collection<RibbonTab> Tabs { get; } = new Collection<RibbonTab>();

        /// <summary>
        /// activeTabOnly is ignored and every tab is searched. AdWindows limits the search to the
        /// active tab when the argument is true.
        /// </summary>
        public RibbonItem FindItem(string id, bool activeTabOnly)
        {
            foreach (RibbonTab tab in Tabs)
            {
                foreach (RibbonPanel panel in tab.Panels)
                {
                    foreach (RibbonItem item in panel.Source.Items)
                    {
                        if (item.Id == id)
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// This does nothing here, unlike AdWindows, which lays the ribbon out again.
        /// </summary>
        public void UpdateLayout()
        {
        }
    }

    public class RibbonItem
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public object ToolTip { get; set; }
        public object Image { get; set; }
        public object LargeImage { get; set; }
    }

    public class RibbonToolTipBase
    {
        public object Content { get; set; }
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public RibbonPanelCollection Panels { get; } = new RibbonPanelCollection();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; }
        public Collection<RibbonItem> Items { get; } = new Collection<RibbonItem>();
    }

    public class RibbonPanelCollection : Collection<RibbonPanel>
    {
    }
}

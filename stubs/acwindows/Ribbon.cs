// Stand-in for AutoCAD's assembly acwindows: only the members that StartupLoaderHelper calls.
using System;
using Autodesk.Windows;

namespace Autodesk.AutoCAD.Ribbon
{
    public static class RibbonServices
    {
        /// <summary>
        /// The palette set is created once with the class, so RibbonPaletteSet is never null here.
        /// In AutoCAD it is null until the ribbon palette has been created.
        /// </summary>
        static readonly RibbonPaletteSet paletteSet = new RibbonPaletteSet();

        public static RibbonPaletteSet RibbonPaletteSet
        {
            get { return paletteSet; }
        }
    }

    public class RibbonPaletteSet
    {
        public RibbonControl RibbonControl { get; } = new RibbonControl();

        public event EventHandler TabLoaded;

        public void LoadTab(RibbonTab tab)
        {
            RibbonControl.Tabs.Add(tab);
            if (TabLoaded != null)
            {
                TabLoaded(tab, EventArgs.Empty);
            }
        }
    }

    public class RibbonCommandButton : RibbonItem
    {
        public string Macro { get; set; }
    }
}

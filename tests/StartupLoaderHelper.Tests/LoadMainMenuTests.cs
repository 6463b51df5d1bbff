/*
 * Checks LoadMainMenu on a freshly reset profile. One test checks which file of a menu's base name
 * goes into MenuFile. The other checks that a shared panel is dropped from one tab only, once the
 * tabs are loaded afterwards. Each test uses its own Profile, whose folder holds the empty menu
 * files made for it.
 */
using System.Linq;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.Windows;
using Xunit;

namespace Autodesk.AdvanceSteel.StartupLoaderHelper.Tests
{
    public class LoadMainMenuTests
    {
        readonly IAcadMainCUIHandler handler = new AcadMainCUIHandler();

        [Fact]
        public void LoadsCuixBeforeCuiAndNothingThatIsMissing()
        {
            using (Profile profile = new Profile("acad", "Drafting & Annotation"))
            {
                // Both AdvanceSteel.cui and AdvanceSteel.cuix exist and only the base path is
                // passed, so a MenuFile ending in .cuix shows that .cuix is chosen over .cui.
                string menu = profile.Menu("AdvanceSteel", ".cui", ".cuix");
                handler.LoadMainMenu(menu);
                Assert.Equal(menu + ".cuix", profile.MenuFile);

                string cui = profile.Menu("AdvanceSteelOld", ".cui");
                handler.LoadMainMenu(cui);
                Assert.Equal(cui + ".cui", profile.MenuFile);

                // No file is made for Missing, and MenuFile keeps the .cui value from before.
                handler.LoadMainMenu(profile.Menu("Missing"));
                Assert.Equal(cui + ".cui", profile.MenuFile);
            }
        }

        [Fact]
        public void RemovesThePanelFromAdvanceSteelsTabOnly()
        {
            using (Profile profile = new Profile("acad", "Drafting & Annotation"))
            {
                handler.LoadMainMenu(profile.Menu("AdvanceSteel", ".cuix"));

                // RBNU_240_959ED sits on both tabs. The asserts expect it gone from
                // AS.RBNU_230_10E6D and kept on ACAD.ID_TabHome3D, with the other panels left in
                // order.
                RibbonTab steel = Tab("AS.RBNU_230_10E6D", "RBNU_1", "RBNU_240_959ED", "RBNU_2");
                RibbonTab home = Tab("ACAD.ID_TabHome3D", "RBNU_240_959ED", "RBNU_1");
                RibbonServices.RibbonPaletteSet.LoadTab(steel);
                RibbonServices.RibbonPaletteSet.LoadTab(home);

                Assert.Equal(new[] { "RBNU_1", "RBNU_2" }, steel.Panels.Select(p => p.Source.Id));
                Assert.Equal(new[] { "RBNU_240_959ED", "RBNU_1" }, home.Panels.Select(p => p.Source.Id));
            }
        }

        static RibbonTab Tab(string id, params string[] panelIds)
        {
            RibbonTab tab = new RibbonTab { Id = id };
            foreach (string panelId in panelIds)
            {
                tab.Panels.Add(new RibbonPanel { Source = new RibbonPanelSource { Id = panelId } });
            }
            return tab;
        }
    }
}

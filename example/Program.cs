/*
 * Sets up the current profile's registry values, then runs one AcadMainCUIHandler operation chosen
 * by the first argument. It prints what that operation left behind. WSCURRENT and MenuFile are
 * written first, and only where they are absent. For LoadMainMenu the tab is loaded after the menu
 * call. For ReplaceToolbarRibbon the tab is loaded before the call, so the button is already on
 * the ribbon when the handler looks for it. A successful run ends by printing MenuFile as stored
 * and WSCURRENT; wrong arguments print the usage text and return 1.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.Windows;
using Microsoft.Win32;

namespace Autodesk.AdvanceSteel.StartupLoaderHelper.Example
{
    /// <summary>
    /// Does the host's part, as AutoCAD, Advance Steel and its installer do, and runs one job of AcadMainCUIHandler.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // This is the same key path the tests build in Profile.Key: the product root key, then
            // Profiles, then the current profile's name.
            string profile = HostApplicationServices.Current.UserRegistryProductRootKey + "\\Profiles\\"
                + Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CPROFILE");
            SetIfMissing(profile + "\\General", "WSCURRENT", "Drafting & Annotation", RegistryValueKind.String);
            SetIfMissing(profile + "\\General Configuration", "MenuFile", "acad", RegistryValueKind.ExpandString);

            IAcadMainCUIHandler handler = new AcadMainCUIHandler();
            // With no arguments the command is empty, which matches no branch and ends in the
            // usage text.
            string command = args.Length > 0 ? args[0] : "";
            if (command == "LoadMainMenu" && args.Length >= 3)
            {
                handler.LoadMainMenu(args[1]);
                RibbonTab tab = new RibbonTab { Id = args[2] };
                foreach (string panelId in args.Skip(3))
                {
                    tab.Panels.Add(new RibbonPanel { Source = new RibbonPanelSource { Id = panelId } });
                }
                // The tab is loaded after LoadMainMenu, so the printed panel ids show the tab as
                // it stands once loaded, not as it was built here.
                RibbonServices.RibbonPaletteSet.LoadTab(tab);
                Console.WriteLine("Panels of " + tab.Id + ": " + string.Join(" ", tab.Panels.Select(p => p.Source.Id)));
            }
            else if (command == "TryToRestoreAcadMenu" && args.Length == 2)
            {
                // bool.Parse accepts only true or false, in any letter case, and throws
                // FormatException for anything else.
                handler.TryToRestoreAcadMenu(bool.Parse(args[1]));
            }
            else if (command == "ReplaceToolbarRibbon" && args.Length == 8)
            {
                // ToolTip starts as a RibbonToolTipBase because the printout casts it back to read
                // Content.
                RibbonCommandButton button = new RibbonCommandButton { Id = args[1], Text = args[1], ToolTip = new RibbonToolTipBase() };
                RibbonPanelSource source = new RibbonPanelSource();
                source.Items.Add(button);
                RibbonTab tab = new RibbonTab();
                tab.Panels.Add(new RibbonPanel { Source = source });
                RibbonServices.RibbonPaletteSet.LoadTab(tab);
                handler.ReplaceToolbarRibbon(args[1], args[2], args[3], args[4], args[5], args[6], args[7]);
                Console.WriteLine("Button text: " + button.Text + ", macro: " + button.Macro + ", tooltip: " + ((RibbonToolTipBase)button.ToolTip).Content);
            }
            else
            {
                Console.Error.WriteLine("usage: LoadMainMenu <file> <tabId> <panelId>...");
                Console.Error.WriteLine("       TryToRestoreAcadMenu true|false");
                Console.Error.WriteLine("       ReplaceToolbarRibbon <buttonId> <resourceDll> <smallBitmap> <largeBitmap> <name> <description> <macro>");
                return 1;
            }

            // Both keys exist because SetIfMissing created them, so OpenSubKey does not return
            // null here.
            using (RegistryKey config = Registry.CurrentUser.OpenSubKey(profile + "\\General Configuration"))
            using (RegistryKey general = Registry.CurrentUser.OpenSubKey(profile + "\\General"))
            {
                // DoNotExpandEnvironmentNames prints the value as stored, so a path such as
                // %VAR%\acad stays unexpanded.
                Console.WriteLine("MenuFile: " + config.GetValue("MenuFile", "", RegistryValueOptions.DoNotExpandEnvironmentNames));
                Console.WriteLine("WSCURRENT: " + general.GetValue("WSCURRENT"));
            }
            return 0;
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it. The value is written only when absent, so a
        /// MenuFile of mymenu that is already there is kept.
        /// </summary>
        static void SetIfMissing(string keyPath, string name, string value, RegistryValueKind kind)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                if (key.GetValue(name) == null)
                {
                    key.SetValue(name, value, kind);
                }
            }
        }
    }
}

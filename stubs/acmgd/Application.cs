// Stand-in for AutoCAD's assembly acmgd: only the members that StartupLoaderHelper calls.
using Microsoft.Win32;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static void LoadMainMenu(string file)
        {
            string profile = (string)Core.Application.GetSystemVariable("CPROFILE");
            string path = HostApplicationServices.Current.UserRegistryProductRootKey + "\\Profiles\\" + profile + "\\General Configuration";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
            {
                // This only stores the given name in MenuFile. AutoCAD's LoadMainMenu loads the
                // customization file itself.
                key.SetValue("MenuFile", file, RegistryValueKind.ExpandString);
            }
        }

        /// <summary>
        /// This does nothing here, unlike AutoCAD, which reloads the loaded menus.
        /// </summary>
        public static void ReloadAllMenus()
        {
        }
    }
}

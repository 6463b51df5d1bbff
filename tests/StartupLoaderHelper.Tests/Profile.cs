/*
 * Gives each test a known profile. Construction deletes the backup file and the profile's whole
 * registry subtree, then writes MenuFile and WSCURRENT afresh. Readers return those values, Backup
 * returns the list RegSaver loads, and Menu makes empty menu files in a per-instance temp folder
 * that Dispose deletes. Test parallelization is off for the assembly because every test writes the
 * same registry key and backup file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Autodesk.AdvanceSteel.StartupLoaderHelper.Tests
{
    /// <summary>
    /// The current AutoCAD profile's keys, written anew for a test, with no backup file and a folder for menu files.
    /// </summary>
    class Profile : IDisposable
    {
        public static readonly string Key = HostApplicationServices.Current.UserRegistryProductRootKey
            + "\\Profiles\\" + Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CPROFILE");
        static readonly string BackupFile = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk\\Advance", "steelmenubackup.bk");

        /// <summary>
        /// A new Guid gives each Profile its own folder, created before the constructor body runs.
        /// </summary>
        public readonly string Folder = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public Profile(string menuFile, string workspace)
        {
            if (File.Exists(BackupFile))
            {
                File.Delete(BackupFile);
            }
            // With false, DeleteSubKeyTree does not throw when the key is absent.
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            Set(menuFile, workspace);
        }

        public void Set(string menuFile, string workspace)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key + "\\General Configuration"))
            {
                // A null menuFile leaves MenuFile unset, giving a profile with no menu.
                if (menuFile != null)
                {
                    key.SetValue("MenuFile", menuFile, RegistryValueKind.ExpandString);
                }
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key + "\\General"))
            {
                key.SetValue("WSCURRENT", workspace);
            }
        }

        public string MenuFile
        {
            // DoNotExpandEnvironmentNames returns the text as written, with %SLH_MENUS% kept. The
            // as string cast gives null when the value is absent.
            get { return Registry.CurrentUser.OpenSubKey(Key + "\\General Configuration").GetValue("MenuFile", null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string; }
        }

        public string Workspace
        {
            get { return Registry.CurrentUser.OpenSubKey(Key + "\\General").GetValue("WSCURRENT") as string; }
        }

        public static List<RegValue> Backup()
        {
            RegSaver saver = new RegSaver();
            saver.LoadFromFile();
            return saver.backup;
        }

        /// <summary>
        /// Menu("AdvanceSteel", ".cui", ".cuix") writes two empty files and returns
        /// Folder\AdvanceSteel without an extension. With no extensions it writes nothing, so the
        /// path names no file.
        /// </summary>
        public string Menu(string name, params string[] extensions)
        {
            string path = System.IO.Path.Combine(Folder, name);
            foreach (string extension in extensions)
            {
                File.WriteAllText(path + extension, "");
            }
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}

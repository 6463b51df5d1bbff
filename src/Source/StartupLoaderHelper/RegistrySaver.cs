/*
 * Keeps the per-profile menu backup as XML in one fixed file under the common application data
 * folder. StartupLoaderHelperFile builds that path and creates its folder when needed. RegSaver
 * holds the list of RegValue entries, each with a profile registry path, a menu file and a
 * workspace. Every save serializes and replaces the whole file, and every load replaces the list
 * in memory with the file's entries.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Xsl;

namespace Autodesk.AdvanceSteel.StartupLoaderHelper
{
    /// <summary>
    /// Handles the path to the menu backup file.
    /// </summary>
    class StartupLoaderHelperFile
    {
        public string MenuBackupFile
        {
            get
            {
                // Reading the property creates the folder if it is missing, so callers can open
                // the returned path for writing straight away.
                string folder = Path.Combine(Path.GetFullPath(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)), "Autodesk\\Advance");
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                return Path.Combine(folder, "steelmenubackup.bk");
            }
        }
    }

    /// <summary>
    /// XmlSerializer needs the public parameterless constructor and the settable properties. Update
    /// also edits entries in place before saving.
    /// </summary>
    [Serializable()]
    public class RegValue
    {
        public string regPath { get; set; }
        public string cuixPath { get; set; }
        public string wscurrent{ get; set; }

        public RegValue() {
            regPath = cuixPath = wscurrent = "";
        }
        public RegValue(string RegPath, string CuixPath, string CurrentWorkspace) {
            regPath = RegPath;
            cuixPath = CuixPath;
            wscurrent = CurrentWorkspace;
        }
    }

    /// <summary>
    /// Saves the backed-up menu settings of the profiles
    /// </summary>
    [XmlRootAttribute("root"), Serializable()]

    public class RegSaver
    {
        [XmlArrayAttribute("RegValueList")]
        public List<RegValue> backup { get; set; }

        public RegSaver()
        {
            backup = new List<RegValue>();
        }

        /// <summary>
        /// FileMode.Create truncates any existing file, so the file always holds exactly the
        /// current list. Errors are discarded, so the caller gets no sign of a failed write.
        /// </summary>
        public void SaveToFile()
        {
            FileStream fs = null;
            try
            {
                StartupLoaderHelperFile m = new StartupLoaderHelperFile();
                XmlSerializer x = new XmlSerializer(this.GetType());
                fs = new FileStream(m.MenuBackupFile, FileMode.Create, FileAccess.Write, FileShare.None);
                x.Serialize(fs, this);
            }
            catch (Exception exp)
            {
                string X = exp.Message;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs = null;
                }
            }
        }
        /// <summary>
        /// If the file does not exist, the list ends up empty. A file that fails to deserialize
        /// throws before the list is cleared, so the current entries stay as they are.
        /// </summary>
        public void LoadFromFile()
        {
            FileStream fs = null;
            try
            {
                StartupLoaderHelperFile m = new StartupLoaderHelperFile();
                XmlSerializer x = new XmlSerializer(this.GetType());
                RegSaver result = null;

                if (File.Exists(m.MenuBackupFile))
                {
                    fs = new FileStream(m.MenuBackupFile, FileMode.Open, FileAccess.Read);
                    result = x.Deserialize(fs) as RegSaver;
                }
                else
                {
                    result = new RegSaver();
                }
                // The entries are copied into the existing list instead of swapping in a new list
                // object.
                backup.Clear();
                foreach (RegValue r in result.backup) {
                    backup.Add(r);
                }
            }
            catch (Exception exp)
            {
                string X = exp.Message;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs = null;
                }
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive comparison of the profile path and returns true on the
        /// first match.
        /// </summary>
        public bool IsSaved(string regPath)
        {
            foreach (RegValue r in backup)
            {
                if (r.regPath == regPath)
                    return true;
            }
            return false;
        }
    }
}

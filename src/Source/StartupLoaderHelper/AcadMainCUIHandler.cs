/*
 * Exposes a COM object that drives the host CAD application through reflection over its managed
 * assemblies: it puts each profile's main menu file back to a saved one, and it changes ribbon
 * buttons. TryToRestoreAcadMenu builds the active profile's registry path. The first time it sees
 * a profile, it records the profile's MenuFile and WSCURRENT values in a RegSaver backup. Update
 * then rewrites any backed-up profile whose menu now names a file containing "advancesteel", and
 * can reload that menu in the running session. ReplaceToolbarRibbon queues RibbonData requests in
 * m_RibbonData, which DoReplaceToolbarRibbon applies and then clears. Loading a main menu also
 * subscribes OnRibbonPaletteSetTabLoaded, which removes one panel from one tab.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Media;

namespace Autodesk.AdvanceSteel.StartupLoaderHelper
{
    /// <summary>
    /// The fixed GUID and ComVisible attribute let COM clients, such as an installer, create this
    /// class and call it through IAcadMainCUIHandler.
    /// </summary>
    [Guid("C4831DF3-2E93-4430-8C54-170FB04A67FC")]
    [ComVisibleAttribute(true)]
   public class AcadMainCUIHandler : IAcadMainCUIHandler
    {
        #region AutoCAD Start Api
        /// <summary>
        /// With this flag, LoadLibraryEx maps the module only as a data file, so its resources can
        /// be read without running any of its code; the exclusive form also keeps the file from
        /// being modified while it is mapped.
        /// </summary>
        private const int LOAD_LIBRARY_AS_DATAFILE_EXCLUSIVE = 0x00000040;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("acad.exe", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int ads_queueexpr(byte[] command);

        /// <summary>
        /// FindResource, LoadResource, LockResource and SizeofResource are used together: find
        /// gives a handle, load and lock give a pointer into the mapped module, and size gives the
        /// byte count. The pointer is valid only while the module stays loaded.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr FindResource(IntPtr hModule, string lpName, int lpType);

        [DllImport("kernel32.dll")]
        static extern IntPtr LockResource(IntPtr hResData);

        [DllImport("Kernel32.dll")]
        static extern uint SizeofResource(IntPtr hModule, IntPtr hResource);

        [DllImport("kernel32.dll")]
        static extern IntPtr LoadResource(IntPtr hModule, IntPtr hResInfo);

        /// <summary>
        /// This is the Win32 resource type for raw data blobs; ConvertTif and the icon fallback use
        /// it to find image bytes stored by name.
        /// </summary>
        static readonly int RT_RCDATA = 10;

        #endregion


        /// <summary>
        /// Pending ribbon change requests. ReplaceToolbarRibbon adds to this list, and
        /// DoReplaceToolbarRibbon empties it when it finishes. A request added while the ribbon
        /// does not exist yet stays here until a later call finds a ribbon control.
        /// </summary>
        ArrayList m_RibbonData = new ArrayList();

		/// <summary>
		/// A public parameterless constructor is what COM activation uses to create the object.
		/// </summary>
		public AcadMainCUIHandler()
		{
		}

        #region Private Member
        /// <summary>
        /// Calls the static Application.LoadMainMenu(file) by name through reflection. Only when
        /// that call returns normally is the TabLoaded handler subscribed. Each successful call
        /// adds one more subscription. Any exception ends the method with no signal to the caller.
        /// </summary>
        private void LoadACADMainMenu(string file)
        {
            try
            {
                // Assembly.Load with a simple name throws when the assembly cannot be found, so
                // the null check is a second guard; a throw lands in the catch below.
                Assembly acmgdAssembly = Assembly.Load("acmgd");
                if (null != acmgdAssembly)
                {
                    Type acAppType = acmgdAssembly.GetType("Autodesk.AutoCAD.ApplicationServices.Application");
                    if (null != acAppType)
                    {
                        // A null target together with BindingFlags.InvokeMethod invokes a static
                        // member; the argument array carries the single menu path.
                        acAppType.InvokeMember("LoadMainMenu", BindingFlags.InvokeMethod, null, null, new object[] { file });

                        // register a callback for detecting the ribbon is loaded
                        RegisterPaletteSetTabLoadedEventHandler();
                    }
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
            }
        }

        /// <summary>
        /// Calls the static Application.ReloadAllMenus with no arguments. TryToRestoreAcadMenu uses
        /// it when the profile's MenuFile value is missing, and then reads the registry again.
        /// </summary>
        private void ReloadAllMenu()
        {
            try
            {
                Assembly acmgdAssembly = Assembly.Load("acmgd");
                if (null != acmgdAssembly)
                {
                    Type acAppType = acmgdAssembly.GetType("Autodesk.AutoCAD.ApplicationServices.Application");
                    if (null != acAppType)
                    {
                        acAppType.InvokeMember
                 ("ReloadAllMenus", BindingFlags.InvokeMethod, null, null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;

            }
        }
        /// <summary>
        /// Returns true when the file name without its extension, after environment variables are
        /// expanded, contains "advancesteel" in any letter case. For example,
        /// "%APPDATA%\\m\\AdvanceSteel_Main" expands, gets ".cuix" appended and yields the name
        /// "advancesteel_main", so the result is true. Null, empty or whitespace input gives false,
        /// and so does any path that makes the Path methods throw.
        /// </summary>
        private bool IsAdvanceSteelCuix(string cuixfile)
        {
            bool isAdvanceSteelCuix = false;
            try
            {
                if (!String.IsNullOrWhiteSpace(cuixfile))
                {
                    // The registry values are read with DoNotExpandEnvironmentNames, so they can
                    // still hold %VAR% parts; expanding them first means the test sees the real
                    // file name.
                    cuixfile = Environment.ExpandEnvironmentVariables(cuixfile);
                    if (!(Path.HasExtension(cuixfile)))
                    {
                        cuixfile += ".cuix";
                    }
                    String name = Path.GetFileNameWithoutExtension(cuixfile).ToLower();
                    if (name.Contains("advancesteel"))
                    {
                        isAdvanceSteelCuix = true;
                    }
                }
            }
            catch
            {
            }
            return isAdvanceSteelCuix;
        }
        #endregion

        #region CalledByInstaller

        /// <summary>
        /// Called by the installer. It backs up the active profile's menu settings once, and then
        /// lets Update restore every backed-up profile. Nothing happens when the registry root or
        /// the profile name cannot be read. All exceptions are caught here and discarded.
        /// </summary>
        public void TryToRestoreAcadMenu(bool loadMenu)
        {
            try
            {
                // CPROFILE names the active profile. getSystemVariable returns "" when the lookup
                // fails, and the blank check below turns that into a no-op.
                Object cprofile = getSystemVariable("CPROFILE");
                string regroot = getRegistryProductRoot();
                // For example, root "Software\\Vendor\\Product" and profile "Default" give
                // "Software\\Vendor\\Product\\Profiles\\Default". The path is relative to
                // HKEY_CURRENT_USER.
                String profilePath = regroot + "\\Profiles\\" + (string)cprofile;
                if (!String.IsNullOrWhiteSpace(regroot) && !String.IsNullOrWhiteSpace((string)cprofile))
                {
                    RegSaver rg = new RegSaver();
                    // Replaces rg.backup with the entries in the backup file; if there is no file
                    // yet, the list is left empty.
                    rg.LoadFromFile();

                    // A profile that already has a backup entry is not read again, so the first
                    // menu recorded for it is kept.
                    if (rg.IsSaved(profilePath))
                    {
                        Update(rg, loadMenu);
                    }
                    else
                    {
                        // Both keys are opened writable on HKEY_CURRENT_USER; OpenSubKey returns
                        // null when a key does not exist.
                        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(profilePath + "\\General Configuration", true);
                        Microsoft.Win32.RegistryKey genkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(profilePath + "\\General", true);
                        // The "notexist" default tells a missing value apart from an empty one.
                        // DoNotExpandEnvironmentNames keeps %VAR% text as written, so the backup
                        // stores the value exactly as it appears in the registry.
                        String cuixFile = key.GetValue("MenuFile", "notexist", Microsoft.Win32.RegistryValueOptions.DoNotExpandEnvironmentNames) as String;
                        String wscurrent = genkey.GetValue("WSCURRENT") as String;
                        if (cuixFile == "notexist")
                        {
                            // The value isn't found in the registry. Do a re-load.
                            ReloadAllMenu();
                            // This second read defaults to "", so a value that is still missing
                            // becomes empty and is not backed up by the check below.
                            cuixFile = key.GetValue("MenuFile", "", Microsoft.Win32.RegistryValueOptions.DoNotExpandEnvironmentNames) as String;
                            wscurrent = genkey.GetValue("WSCURRENT") as String;
                        }

                        // Check if we already have modified the originals!
                        if (!IsAdvanceSteelCuix(cuixFile) && !string.IsNullOrWhiteSpace(cuixFile))
                        {
                            // Only a non-blank menu whose name does not contain "advancesteel" is
                            // backed up. If the profile already points at such a file, no entry is
                            // made, and the next call treats the profile as unsaved again. The
                            // file is written at once, so the entry survives even if Update fails.
                            rg.backup.Add(new RegValue(profilePath, cuixFile, wscurrent));
                            rg.SaveToFile();
                        }
                        else
                        {
                            IsAdvanceSteelCuix(cuixFile);
                        }
                        // Update walks every backed-up profile, not only the active one.
                        Update(rg, loadMenu);
                    }
                }

            }
            catch (Exception exp)
            {
                string MessageTester = exp.Message;
            }

        }


        /// <summary>
        /// For each backup entry, compares the profile's live MenuFile value with the saved one. If
        /// they are equal, it only refreshes the saved workspace. If the live value names an
        /// "advancesteel" file, it restores the saved menu and workspace. Any other live value
        /// replaces the saved one. Each entry has its own try, so one broken profile does not stop
        /// the others, and every change rewrites the whole backup file.
        /// </summary>
        private void Update(RegSaver rg, bool loadMenu)
        {
            // The active profile's path is built the same way as in TryToRestoreAcadMenu, so it
            // can be compared string for string with each entry's regPath.
            Object cprofile = getSystemVariable("CPROFILE");
            String currentprofilePath = getRegistryProductRoot() + "\\Profiles\\" + ( string ) cprofile;
            foreach (RegValue r in rg.backup)
            {
                try
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(r.regPath + "\\General Configuration", true);
                    Microsoft.Win32.RegistryKey genkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(r.regPath + "\\General", true);
                    // An entry whose profile keys no longer exist is skipped and kept in the
                    // backup.
                    if (key != null && genkey != null)
                    {
                        String cuixFile = key.GetValue("MenuFile", "notexist", Microsoft.Win32.RegistryValueOptions.DoNotExpandEnvironmentNames) as String;
                        // An empty default makes a missing WSCURRENT compare as "" against the
                        // saved workspace.
                        String currentwscurrent = genkey.GetValue("WSCURRENT", "") as String;
                        if (cuixFile == "notexist")
                        {
                            // A profile with no MenuFile value is left untouched this time.
                            continue;
                        }
                        if (r.cuixPath == cuixFile)
                        {
                            // The menu is still the user's own, so only a workspace change is
                            // carried into the backup. This keeps the value that a later restore
                            // writes back up to date.
                            if (r.wscurrent != currentwscurrent)
                            {
                                r.wscurrent = currentwscurrent;
                                rg.SaveToFile();
                            }


                        }
                        else if (IsAdvanceSteelCuix(cuixFile))
                        {
                            // Writing the value as ExpandString lets a saved %VAR% path expand
                            // when it is read, matching how it was read back unexpanded.
                            key.SetValue("MenuFile", r.cuixPath, Microsoft.Win32.RegistryValueKind.ExpandString);
                            genkey.SetValue("WSCURRENT", r.wscurrent);
                            if (loadMenu)
                            {
                                // Only the active profile is reloaded in the running session;
                                // other profiles get only the registry change.
                                if (r.regPath == currentprofilePath)
                                {
                                    // A stored path may lack an extension. The code tries ".cuix"
                                    // first and then ".cui", and keeps the path unchanged if
                                    // neither file exists. For example, "C:\\m\\acad" becomes
                                    // "C:\\m\\acad.cuix" when that file is present.
                                    string fullPath = Environment.ExpandEnvironmentVariables(r.cuixPath);
                                    if (!(Path.HasExtension(fullPath)))
                                    {
                                        if (File.Exists(fullPath + ".cuix"))
                                        {
                                            fullPath += ".cuix";
                                        }
                                        else if (File.Exists(fullPath + ".cui"))
                                        {
                                            fullPath += ".cui";
                                        }
                                    }

                                    LoadACADMainMenu(fullPath);
                                }
                            }

                        }
                        else
                        {
                            // The user has switched to some other menu that is not an
                            // "advancesteel" file, so that menu and its workspace become the new
                            // values to restore later.
                            r.cuixPath = cuixFile;
                            r.wscurrent = currentwscurrent;
                            rg.SaveToFile();
                        }
                    }
                }
                catch (Exception exp)
                {
                    string MessageTester = exp.Message;
                }

            }
        }

        /// <summary>
        /// Resolves a missing extension the same way Update does (".cuix", then ".cui"), and loads
        /// the file only if it then exists; otherwise nothing happens. A path that already has an
        /// extension is used as given. Loading also subscribes the ribbon tab handler.
        /// </summary>
        public void LoadMainMenu(string strFile)
        {
            try
            {
                if (!(Path.HasExtension(strFile)))
                {
                    if (File.Exists(strFile + ".cuix"))
                    {
                        strFile += ".cuix";
                    }
                    else if (File.Exists(strFile + ".cui"))
                    {
                        strFile += ".cui";
                    }
                }

                if (File.Exists(strFile))
                {
                    LoadACADMainMenu(strFile);
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
            }
        }



        /// <summary>
        /// Reads a host system variable through the static Core.Application.GetSystemVariable. The
        /// value comes back as object because variables differ in type; for example, CPROFILE is
        /// used as a string and COLORTHEME as a short. On any failure the result is "".
        /// </summary>
        private object getSystemVariable(string varName)
        {
            object result = "";
            try
            {
                Assembly acAppMgd = Assembly.Load("accoremgd");
                if (null != acAppMgd)
                {
                    Type SysVariableType = acAppMgd.GetType("Autodesk.AutoCAD.ApplicationServices.Core.Application");
                    if (null != SysVariableType)
                    {
                        result = SysVariableType.InvokeMember("GetSystemVariable", BindingFlags.InvokeMethod, null, null, new object[] { varName });
                    }
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// Reads UserRegistryProductRootKey from HostApplicationServices.Current. Callers join this
        /// key path with "\\Profiles\\" under HKEY_CURRENT_USER. Any failure, including a missing
        /// Current property, yields "".
        /// </summary>
        private string getRegistryProductRoot()
        {
            string productRoot = "";
            try
            {
                // Get the product's install root.
                Assembly acDbMgdAssembly = Assembly.Load("acdbmgd");
                if (null != acDbMgdAssembly)
                {
                    Type HAppType = acDbMgdAssembly.GetType("Autodesk.AutoCAD.DatabaseServices.HostApplicationServices");
                    if (null != HAppType)
                    {
                        object HApp = HAppType.GetProperty("Current").GetValue(null, null);
                        PropertyInfo propertyInfo = HAppType.GetProperty("UserRegistryProductRootKey");
                        if (propertyInfo != null)
                            productRoot = (string)propertyInfo.GetValue(HApp, null);
                    }
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
            }
            return productRoot;
        }

        /// <summary>
        /// Records one button change and applies it at once if the ribbon already exists; otherwise
        /// the request waits in m_RibbonData. The resource module path is chosen here from the
        /// COLORTHEME system variable, so the theme at queue time decides which file's images are
        /// used.
        /// </summary>
        public void ReplaceToolbarRibbon(string sRibbonButtonID, string sResourceDllNameFullPath,
                string sNewSmallBitmap, string sNewLargeBitmap, string sNewName, string sNewDescription, string sNewCommandMacro)
        {
            try
            {
                object ribbonControl = null;

                Assembly acwindowsAssembly = Assembly.Load("acwindows");
                if (null != acwindowsAssembly)
                {
                    Type RPType = acwindowsAssembly.GetType("Autodesk.AutoCAD.Ribbon.RibbonPaletteSet");
                    Type RSType = acwindowsAssembly.GetType("Autodesk.AutoCAD.Ribbon.RibbonServices");
                    object RPSet = RSType.GetProperty("RibbonPaletteSet").GetValue(null, null);
                    if (RPSet != null)
                    {
                        // RibbonControl is read as a property of the palette set instance; it
                        // stays null while no palette set exists.
                        ribbonControl = RPType.InvokeMember("RibbonControl", BindingFlags.GetProperty, null, RPSet, null);
                    }

                    String s = sResourceDllNameFullPath;
                    // The unboxing cast requires COLORTHEME to come back as a short. If the lookup
                    // failed and returned "", the cast throws and the request is dropped before it
                    // is queued.
                    short sh = (short)getSystemVariable("COLORTHEME");
                    if (1 == sh)
                    {
                        // When COLORTHEME is 1 and the path ends with "AdvanceSteel.dll", the file
                        // name is swapped for "AdvanceSteel_Light.dll" in the same folder.
                        if (sResourceDllNameFullPath.EndsWith("AdvanceSteel.dll"))
                        {
                            // For example, "C:\\P\\AdvanceSteel.dll" has its last backslash at
                            // index 4, so Remove(5) leaves "C:\\P\\", and the result is
                            // "C:\\P\\AdvanceSteel_Light.dll". A path with no backslash gives
                            // index -1 and just "AdvanceSteel_Light.dll".
                            int l = s.LastIndexOf("\\");
                            s = s.Remove(l + 1);
                            s += "AdvanceSteel_Light.dll";
                        }
                    }

                    RibbonData rd = new RibbonData(sRibbonButtonID, s, sNewSmallBitmap, sNewLargeBitmap, sNewName, sNewDescription, sNewCommandMacro);
                    m_RibbonData.Add(rd);

                    if (ribbonControl == null)
                        return;

                    DoReplaceToolbarRibbon(ribbonControl);
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
            }
        }

        /// <summary>
        /// Applies every queued request to the given ribbon control. Each request finds its item by
        /// ID; only items of type RibbonCommandButton, or a subclass, are changed. The text, macro
        /// and tooltip are set first, then the layout is updated, then the images are tried from up
        /// to three resource formats. An early return on a null control leaves the queue intact.
        /// Otherwise the queue is emptied at the end, even after an exception.
        /// </summary>
        public void DoReplaceToolbarRibbon(object ribbonControl)
        {
            try
            {
                Assembly adwindowsAssembly = Assembly.Load("adwindows");
                Assembly acwindowsAssembly = Assembly.Load("acwindows");

                if (null != adwindowsAssembly && null != acwindowsAssembly)
                {
                    Type RControlType = adwindowsAssembly.GetType("Autodesk.Windows.RibbonControl");
                    Type RItType = adwindowsAssembly.GetType("Autodesk.Windows.RibbonItem");
                    Type RCBType = acwindowsAssembly.GetType("Autodesk.AutoCAD.Ribbon.RibbonCommandButton");
                    Type RTTType = adwindowsAssembly.GetType("Autodesk.Windows.RibbonToolTipBase");
                    if (null != RControlType)
                    {
                        if (ribbonControl == null)
                            return;

                        //find the menus one by one
                        foreach (RibbonData rd in m_RibbonData)
                        {
                            // FindItem is called with the button ID and false; a null result skips
                            // the request.
                            object[] RibbonParam = new object[2];
                            RibbonParam[0] = rd.sRibbonButtonID;
                            RibbonParam[1] = false;
                            object myRButton = RControlType.InvokeMember("FindItem", BindingFlags.InvokeMethod, null, ribbonControl, RibbonParam);
                            if (null != myRButton)
                            {
                                if (myRButton.GetType().IsSubclassOf(RCBType) || myRButton.GetType() == RCBType)
                                {
                                    //Change name
                                    if (rd.sRibbonButtonID == "AST_TAG1911" && !String.IsNullOrEmpty(rd.sNewName))
                                    {
                                        string nametext = RItType.InvokeMember("Text", BindingFlags.GetProperty, null, myRButton, null) as string;
                                        string[] nameToken = nametext.Split('-');
                                        if (nameToken.Length > 1)
                                        {
                                            nametext = nameToken[0] + "-" + rd.sNewName;
                                        }
                                        else
                                        {
                                            nametext = nametext + "-" + rd.sNewName;
                                        }
                                        string[] ribbonParam = { nametext };
                                        RItType.InvokeMember("Text", BindingFlags.SetProperty, null, myRButton, ribbonParam);
                                    }
                                    else if (!String.IsNullOrEmpty(rd.sNewName))
                                    {
                                        string[] ribbonParam = { rd.sNewName };
                                        RItType.InvokeMember("Text", BindingFlags.SetProperty, null, myRButton, ribbonParam);
                                    }
                                    // Macro is set through the RibbonCommandButton type, which the
                                    // type check above guarantees.
                                    if (!string.IsNullOrEmpty(rd.sNewCommandMacro))
                                    {
                                        string[] ribbonParam = { rd.sNewCommandMacro };
                                        RCBType.InvokeMember("Macro", BindingFlags.SetProperty, null, myRButton, ribbonParam);
                                    }

                                    //Change description
                                    object tooltip = RItType.InvokeMember("ToolTip", BindingFlags.GetProperty, null, myRButton, null);
                                    // The description goes into the tooltip's Content only when
                                    // the tooltip is a RibbonToolTipBase or a subclass; a null
                                    // tooltip or any other tooltip object is left unchanged.
                                    if (!String.IsNullOrEmpty(rd.sNewDescription))
                                    {
                                        if (null != tooltip && (tooltip.GetType().IsSubclassOf(RTTType) || tooltip.GetType() == RTTType))
                                        {
                                            object[] ribbonParam = { rd.sNewDescription };
                                            RTTType.InvokeMember("Content", BindingFlags.SetProperty, null, tooltip, ribbonParam);
                                        }
                                    }
                                    //Update change
                                    RControlType.InvokeMember("UpdateLayout", BindingFlags.InvokeMethod, null, ribbonControl, null);

                                    //Change bitmap
                                    bool bBitmapChanged = false;
                                    // Images change only when both a small and a large resource
                                    // name are given. Each stage below applies its images only if
                                    // both of them decode.
                                    if (!String.IsNullOrEmpty(rd.sNewSmallBitmap) && !String.IsNullOrEmpty(rd.sNewLargeBitmap))
                                    {
                                        //try to find F/X resource
                                        IntPtr myDll = LoadLibraryEx(rd.sResourceDllNameFullPath, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE_EXCLUSIVE);
                                        try
                                        {
                                            // First attempt: the names are read as Win32 bitmap
                                            // resources, and ConvertBitmap makes the light gray
                                            // background transparent.
                                            BitmapSource SmallBitmap = ConvertBitmap(System.Drawing.Bitmap.FromResource(myDll, rd.sNewSmallBitmap));
                                            BitmapSource LargeBitmap = ConvertBitmap(System.Drawing.Bitmap.FromResource(myDll, rd.sNewLargeBitmap));
                                            if (null != SmallBitmap && null != LargeBitmap)
                                            {
                                                object[] ribbonParam = { SmallBitmap };
                                                RItType.InvokeMember("Image", BindingFlags.SetProperty, null, myRButton, ribbonParam);
                                                ribbonParam[0] = LargeBitmap;
                                                RItType.InvokeMember("LargeImage", BindingFlags.SetProperty, null, myRButton, ribbonParam);
                                                bBitmapChanged = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string strMessage = ex.Message;
                                        }
                                        if (!bBitmapChanged)
                                        {
                                            try
                                            {
                                                //try to find F/X resource
                                                IntPtr hBitmap = FindResource(myDll, rd.sNewSmallBitmap, RT_RCDATA);
                                                if (hBitmap != IntPtr.Zero)
                                                {
                                                    uint uiSize = SizeofResource(myDll, hBitmap);
                                                    IntPtr pData = LockResource(LoadResource(myDll, hBitmap));

                                                    byte[] data = new byte[uiSize];
                                                    // This copies the bytes out of the mapped module
                                                    // into managed memory, so the streams below do not
                                                    // depend on the module staying loaded.
                                                    Marshal.Copy(pData, data, 0, (int)uiSize);

                                                    Icon SmallIcon = new Icon(new MemoryStream(data), new System.Drawing.Size(16, 16));
                                                    Icon LargeIcon = new Icon(new MemoryStream(data), new System.Drawing.Size(32, 32));
                                                    ImageSource SmallBitmap = ConvertIcon(SmallIcon);
                                                    ImageSource LargeBitmap = ConvertIcon(LargeIcon);

                                                    if (null != SmallBitmap && null != LargeBitmap)
                                                    {
                                                        object[] ribbonParam = { SmallBitmap };
                                                        RItType.InvokeMember("Image", BindingFlags.SetProperty, null, myRButton, ribbonParam);
                                                        ribbonParam[0] = LargeBitmap;
                                                        RItType.InvokeMember("LargeImage", BindingFlags.SetProperty, null, myRButton, ribbonParam);
                                                        bBitmapChanged = true;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string strMessage = ex.Message;

                                            }
                                        }
                                        if (!bBitmapChanged)
                                        {
                                            try
                                            {
                                                // Third attempt: each name's raw data resource is
                                                // decoded by ConvertTif; a missing resource gives
                                                // null, so no image is set.
                                                BitmapSource SmallBitmap = ConvertTif(myDll, rd.sNewSmallBitmap);
                                                BitmapSource LargeBitmap = ConvertTif(myDll, rd.sNewLargeBitmap);
                                                if (null != SmallBitmap && null != LargeBitmap)
                                                {
                                                    object[] ribbonParam = { SmallBitmap };
                                                    RItType.InvokeMember("Image", BindingFlags.SetProperty, null, myRButton, ribbonParam);
                                                    ribbonParam[0] = LargeBitmap;
                                                    RItType.InvokeMember("LargeImage", BindingFlags.SetProperty, null, myRButton, ribbonParam);
                                                    bBitmapChanged = true;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string strMessage = ex.Message;
                                            }
                                        }

                                        FreeLibrary(myDll);
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
            }

            // Reached after normal completion and after any caught exception, so requests that
            // failed are not retried.
            m_RibbonData.Clear();
        }

        /// <summary>
        /// Saves the GDI+ bitmap as BMP bytes and reloads them as a WPF BitmapImage. It then
        /// returns a copy in which every pixel of exactly RGB(192,192,192) has alpha 0.
        /// </summary>
        private static BitmapSource ConvertBitmap(System.Drawing.Bitmap dImg)
        {
            MemoryStream oMemoryStream = new MemoryStream();
            dImg.Save(oMemoryStream, ImageFormat.Bmp);
            System.Windows.Media.Imaging.BitmapImage oBitmapImage = new System.Windows.Media.Imaging.BitmapImage();
            oBitmapImage.BeginInit();
            oBitmapImage.StreamSource = new MemoryStream(oMemoryStream.ToArray());
            oBitmapImage.EndInit();

            return MakeTransparentBitmap(oBitmapImage, System.Drawing.Color.FromArgb(192,192,192));
        }

        /// <summary>
        /// Converts an icon to a GDI+ bitmap, calls MakeTransparent on it, and builds a WPF
        /// BitmapSource from the bitmap's HBITMAP at its own size.
        /// </summary>
        private static ImageSource ConvertIcon(Icon icon)
        {
            Bitmap oBitmap = icon.ToBitmap();
            oBitmap.MakeTransparent();
            BitmapSource src = Imaging.CreateBitmapSourceFromHBitmap(oBitmap.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            return src;
        }

         /// <summary>
         /// Converts to Bgra32 when needed, so each pixel is 4 bytes in blue, green, red, alpha
         /// order. Pixels whose color bytes match transparentColor get alpha 0; all others keep
         /// their alpha. For example, a 16x16 image has stride 64 and 1024 bytes, and the loop
         /// steps 4 bytes at a time over its 256 pixels.
         /// </summary>
         private static BitmapSource MakeTransparentBitmap(BitmapSource sourceImage, System.Drawing.Color transparentColor)
        {       
            if (sourceImage.Format != System.Windows.Media.PixelFormats.Bgra32)
            {
          
                sourceImage = new System.Windows.Media.Imaging.FormatConvertedBitmap(sourceImage, System.Windows.Media.PixelFormats.Bgra32,
                   null, 0);
            }
          
            // Get the bitmap's characteristics.
            int stride = sourceImage.PixelWidth * sourceImage.Format.BitsPerPixel / 8;
            byte[] pixelData = new byte[sourceImage.PixelHeight * stride];
            sourceImage.CopyPixels(pixelData, stride, 0);
           
            // Set every pixel with the indicated color to alpha 0.
            byte transR = transparentColor.R;
            byte transG = transparentColor.G;
            byte transB = transparentColor.B;
            for (int pixel = 0;
                pixel < sourceImage.PixelHeight * stride; 
                pixel += sourceImage.Format.BitsPerPixel / 8)
            {
                // The bytes are compared in blue, green, red order because that is the Bgra32
                // layout; byte 3 of each pixel is its alpha.
                if (pixelData[pixel] == transB && 
                        pixelData[pixel + 1] == transG && 
                        pixelData[pixel + 2] == transR)
                {
                    pixelData[pixel + 3] = 0;
                }
            }
            
            // Create a new image from the revised pixel data.
            return BitmapSource.Create(
                sourceImage.PixelWidth, sourceImage.PixelHeight,
                sourceImage.DpiX, sourceImage.DpiY, System.Windows.Media.PixelFormats.Bgra32,
                sourceImage.Palette, pixelData, stride);
        }

        /// <summary>
        /// Reads the raw data resource named resName and builds an AdaptiveBitmap from its bytes
        /// through that type's Stream constructor; the result is cast to BitmapSource. Returns null
        /// when the resource is missing. The assembly is loaded before the lookup, so a failed load
        /// throws even for a missing resource; the caller catches it.
        /// </summary>
        private static BitmapSource ConvertTif(IntPtr hModule, string resName)
        {
            Type bitmapClass = Assembly.Load("adUiMgd").GetType("Autodesk.Windows.Media.AdaptiveBitmap");

            IntPtr hBitmap = FindResource(hModule, resName, RT_RCDATA);
            if (hBitmap != IntPtr.Zero)
            {
                uint uiSize = SizeofResource(hModule, hBitmap);
                IntPtr pData = LockResource(LoadResource(hModule, hBitmap));

                byte[] data = new byte[uiSize];
                Marshal.Copy(pData, data, 0, (int)uiSize);
                return (BitmapSource)bitmapClass.GetConstructor(new Type[] { typeof(Stream) }).Invoke(new object[] { new MemoryStream(data) });
            }
            return null;
        }

        /// <summary>
        /// Static handler for the ribbon's TabLoaded event. It acts only when the loaded tab's Id
        /// is "AS.RBNU_230_10E6D", and then removes the first panel whose source Id is
        /// "RBNU_240_959ED". Once that panel is gone, later events find nothing, so repeated calls
        /// change nothing.
        /// </summary>
        private static void OnRibbonPaletteSetTabLoaded(object sender, EventArgs e)
        {
            try
            {
                string strIdToRemove = "RBNU_240_959ED";

                //This method will be called several times
                //The status tab is loaded after the home tab loaded event
                string strStatusTabId = "AS.RBNU_230_10E6D";

                Assembly adwindowsAssembly = Assembly.Load("adwindows");
                if (null == adwindowsAssembly)
                    return;

                Type RTabType = adwindowsAssembly.GetType("Autodesk.Windows.RibbonTab");
                Type RPanelType = adwindowsAssembly.GetType("Autodesk.Windows.RibbonPanel");
                Type RPanelSourceType = adwindowsAssembly.GetType("Autodesk.Windows.RibbonPanelSource");
                Type RPanelCollectionType = adwindowsAssembly.GetType("Autodesk.Windows.RibbonPanelCollection");
                if (null == RTabType || null == RPanelType || null == RPanelSourceType || null == RPanelCollectionType)
                    return;

                //What the TabLoaded event raised for
                object strTabId = RTabType.InvokeMember("Id", BindingFlags.GetProperty, null, sender, null);
                // string.Equals(object) is true only for a string with the same value, so a
                // non-string Id also ends the handler.
                if (null == strTabId || !(strStatusTabId.Equals(strTabId)))
                    return;


                bool bFound = false;
                int index = 0;

                //Find the RibbonPanels
                object panels = RTabType.InvokeMember("Panels", BindingFlags.GetProperty, null, sender, null);
                if (null == panels)
                    return;

                //use foreach here for the Ienumerator doesn't offer [] accessor
                foreach (object p in ((IEnumerable)panels))
                {
                    // A panel without a source cannot match, but it still counts toward index, so
                    // index stays equal to the panel's position in the collection.
                    object source = RPanelType.InvokeMember("Source", BindingFlags.GetProperty, null, p, null);
                    if (null != source)
                    {
                        object sourceId = RPanelSourceType.InvokeMember("Id", BindingFlags.GetProperty, null, source, null);
                        if (strIdToRemove.Equals(sourceId))
                        {
                            bFound = true;
                            break;
                        }
                    }
                    // For example, a match at the third panel stops the loop with index 2.
                    index++;
                }
                if (bFound)
                {
                    object[] ps = { index };

                    //FOUND and remove it
                    RPanelCollectionType.InvokeMember("RemoveAt", BindingFlags.InvokeMethod, null, panels, ps);
                }


            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
            }
        }

        /// <summary>
        /// Subscribes OnRibbonPaletteSetTabLoaded to the palette set's TabLoaded event. If the
        /// ribbon palette set does not exist yet, nothing is subscribed. Errors are not caught
        /// here; LoadACADMainMenu's catch absorbs them.
        /// </summary>
        private void RegisterPaletteSetTabLoadedEventHandler()
        {
             Assembly acwindowsAssembly = Assembly.Load("acwindows");
            if (null == acwindowsAssembly)
                return;

            Type RPType = acwindowsAssembly.GetType("Autodesk.AutoCAD.Ribbon.RibbonPaletteSet");
            Type RSType = acwindowsAssembly.GetType("Autodesk.AutoCAD.Ribbon.RibbonServices");

            if (null == RPType || null == RSType)
                return;

            object RPSet = RSType.GetProperty("RibbonPaletteSet").GetValue(null, null);
            if (null == RPSet)
                return;

            EventInfo eventInfo = RPType.GetEvent("TabLoaded");

            if (null == eventInfo)
                return;
            // Register a call back for the eventInfo

            Type tDelegate = eventInfo.EventHandlerType;
            // The handler is looked up by its literal name as a static non-public method. Renaming
            // it or changing its visibility makes this lookup return null and silently skips the
            // subscription.
            MethodInfo handlerMethod = typeof(AcadMainCUIHandler).GetMethod("OnRibbonPaletteSetTabLoaded", BindingFlags.Static | BindingFlags.NonPublic);
            if (null == handlerMethod)
                return;
            // CreateDelegate binds the (object, EventArgs) method to the event's own delegate
            // type; it throws if that type's parameters are not compatible.
            Delegate d = Delegate.CreateDelegate(tDelegate, handlerMethod);
            MethodInfo addHandler = eventInfo.GetAddMethod();
            object[] addHandlerArgs = { d };
            // Invoking the event's add accessor on the palette set instance is the reflective form
            // of "+=".
            addHandler.Invoke(RPSet, addHandlerArgs);
        }

        /// <summary>
        /// One queued button change. Empty or null name, description or macro fields leave that
        /// attribute unchanged, and both image names are needed before images are changed. The
        /// resource path may already be the "_Light" variant chosen when the request was queued.
        /// </summary>
        class RibbonData
            {
                public string sRibbonButtonID;
                public string sResourceDllNameFullPath;
                public string sNewSmallBitmap;
                public string sNewLargeBitmap;
                public string sNewName;
                public string sNewDescription;
                public string sNewCommandMacro;

                public RibbonData(
                      string _sRibbonButtonID
                    , string _sResourceDllNameFullPath
                    , string _sNewSmallBitmap
                    , string _sNewLargeBitmap
                    , string _sNewName
                    , string _sNewDescription
                    , string _sNewCommandMacro)
                {
                    sRibbonButtonID = _sRibbonButtonID;
                    sResourceDllNameFullPath = _sResourceDllNameFullPath;
                    sNewSmallBitmap = _sNewSmallBitmap;
                    sNewLargeBitmap = _sNewLargeBitmap;
                    sNewName = _sNewName;
                    sNewDescription = _sNewDescription;
                    sNewCommandMacro = _sNewCommandMacro;
                }

            };

        #endregion

    }


}

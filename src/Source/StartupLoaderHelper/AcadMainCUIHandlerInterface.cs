/*
 * Declares the COM-visible interface, with a fixed GUID, through which outside callers load a main
 * menu file, restore profile menus and queue ribbon button changes.
 */
using System;
using System.Runtime.InteropServices;

namespace Autodesk.AdvanceSteel.StartupLoaderHelper
{
    [Guid("0B22DCBB-E081-4904-9C9C-0D4A3CEFC813")]
    [ComVisibleAttribute(true)]
    public interface IAcadMainCUIHandler
    {
        void LoadMainMenu(string strFile);
        void TryToRestoreAcadMenu(bool loadMenu);
        void ReplaceToolbarRibbon(string sRibbonButtonID, string sResourceDllNameFullPath, string sNewSmallBitmap, string sNewLargeBitmap, string sNewName, string sNewDescription, string sNewCommandMacro);
    }
}

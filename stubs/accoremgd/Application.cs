// Stand-in for AutoCAD's assembly accoremgd: only the members that StartupLoaderHelper calls.
using System;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static object GetSystemVariable(string name)
        {
            // Only two variables are known here, and their values are fixed. AutoCAD instead reads
            // the live setting, so CPROFILE here always names the same profile.
            switch (name.ToUpperInvariant())
            {
                case "CPROFILE":
                    return "<<Unnamed Profile>>";
                case "COLORTHEME":
                    return (short)0;
                default:
                    throw new ArgumentException("Unknown system variable " + name);
            }
        }
    }
}

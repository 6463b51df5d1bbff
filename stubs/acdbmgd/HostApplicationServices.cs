// Stand-in for AutoCAD's assembly acdbmgd: only the members that StartupLoaderHelper calls.
namespace Autodesk.AutoCAD.DatabaseServices
{
    public class HostApplicationServices
    {
        static readonly HostApplicationServices current = new HostApplicationServices();

        public static HostApplicationServices Current
        {
            get { return current; }
        }

        public string UserRegistryProductRootKey
        {
            // Fixed key; AutoCAD gives its running product's.
            get { return "Software\\Autodesk\\AutoCAD\\R24.0\\ACAD-4101:409"; }
        }
    }
}

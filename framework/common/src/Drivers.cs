// Stand-in for the host's USB driver installer: installing Windows drivers for a phone is the
// device's side, not rebuilt here; every driver counts as installed.
namespace evritra.mivenor.service.common.utilities
{
    public enum DriverType { FTDI, FASTBOOT, MTK }

    public static class DriversHelper
    {
        public static bool CheckDriverInstall(DriverType driverType) => true;

        public static void InstallInfDriver(DriverType driverType, out string output)
        {
            output = null;
        }
    }
}

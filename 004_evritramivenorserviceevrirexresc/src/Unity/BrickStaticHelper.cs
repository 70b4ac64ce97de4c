using evritra.mivenor.service.common.utilities;

namespace evritra.mivenor.service.evrirex.rescue.Unity
{
    public static class BrickStaticHelper
    {
        public static string GetSaveRomPath() => Configurations.SaveRomPath;
    }
}

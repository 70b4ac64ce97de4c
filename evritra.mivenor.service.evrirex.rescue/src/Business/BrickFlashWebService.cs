/*
 * Reads the ROM save folder once at construction into romSavePath. GetDevicesEx returns without
 * calling either callback, and GetRomsEx returns null for any model name and hardware code.
 */
using evritra.mivenor.service.evrirex.rescue.Entity;
using evritra.mivenor.service.evrirex.rescue.Unity;
using evritra.mivenor.service.evrirex.rescue.Unity.Process;
using System;
using System.Collections.Generic;

namespace evritra.mivenor.service.evrirex.rescue.Business
{
    public class BrickFlashWebService
    {
        public BrickFlashWebService()
        {
            romSavePath = BrickStaticHelper.GetSaveRomPath();
        }

        public void GetDevicesEx(string strQuery, Action<IEnumerable<ModelNameEntity>> callback, Action<BrickFlashNetWorkStatus> exceptionCallback)
        {
        }

        public List<RomEntity> GetRomsEx(string modelname, string hwcode)
        {
            return null;
        }

        private string romSavePath;
    }
}

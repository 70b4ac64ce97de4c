/*
 * Builds RescueDeviceInfoModel records from two sources and checks whether a fastboot readout is
 * complete enough to use. One source is a matched resource response plus its request parameters.
 * The other is a sorted list of fastboot key/value readouts. The two ModelFastbootParamsReadCheck
 * overloads report failure through a bool, and where possible they also name the offending readout
 * key in the out parameter. The key names they report match the keys that GetFastBootFlashInfo
 * reads, so a failed field can be traced back to the fastboot variable it came from.
 */
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using evritra.mivenor.service.evrirex.rescue.ServiceProxy;
using System.Collections.Generic;

namespace evritra.mivenor.service.evrirex.rescue.Unity
{
    public class SyncRescueFlashInfo
    {

        public SyncRescueFlashInfo()
        {

        }

        /// <summary>
        /// SyncRescueFlashInfoToServer
        /// </summary>
        public void SyncRescueFlashInfoToServer()
        {
            // A model is created here with no fields assigned. It is passed as is to the shared
            // web service proxy.
            RescueDeviceInfoModel rescueDeviceInfo = new RescueDeviceInfoModel();
            WebServiceProxy.SingleInstance.SyncRescueFlashInfo(rescueDeviceInfo);
        }

        public RescueDeviceInfoModel GetRescueFlashInfo(ResourceRequestModel requestParams, ResourceResponseModel resources)
        {
            // The version is taken from the name of the matched ROM resource. Memory, SIM count
            // and country come from the request's parameters rather than from the response.
            return new RescueDeviceInfoModel
            {
                Brand = resources.Brand,
                ModelName = resources.ModelName,
                HWCode = resources.HWCode,
                Version = resources.RomResource.Name,
                Memory = requestParams.GetParameter("memory"),
                SimCount = requestParams.GetParameter("simCount"),
                Country = requestParams.GetParameter("country")
            };
        }
        /// <summary>
        /// Copies the fastboot keys onto the record. A missing key leaves that field null, because
        /// TryGetValue writes null on a miss. Brand is always set to "Pritatro".
        /// </summary>
        public RescueDeviceInfoModel GetFastBootFlashInfo(SortedList<string, string> infos)
        {
            RescueDeviceInfoModel rescueDeviceInfo = new RescueDeviceInfoModel();
            string info = null;
            infos.TryGetValue("sku", out info);
            rescueDeviceInfo.ModelName = info;
            infos.TryGetValue("imei", out info);
            rescueDeviceInfo.IMEI = info;
            infos.TryGetValue("version-baseband", out info);
            rescueDeviceInfo.FSGVersion = info;
            infos.TryGetValue("ro.build.fingerprint", out info);
            rescueDeviceInfo.FingerPrint = info;
            infos.TryGetValue("ro.carrier", out info);
            rescueDeviceInfo.RoCarrier = info;
            infos.TryGetValue("ro.build.version.full", out info);
            rescueDeviceInfo.BlurVersion = info;
            infos.TryGetValue("softwareVersion", out info);
            rescueDeviceInfo.SoftwareVersion = info;
            infos.TryGetValue("carrier", out info);
            rescueDeviceInfo.Carrier = info;
            // This value feeds SimCount. The platform-specific check in the second
            // ModelFastbootParamsReadCheck overload requires it to be non-empty.
            infos.TryGetValue("oem hw dualsim", out info);
            rescueDeviceInfo.SimCount = info;
            // Unlike the fields above, SN is only assigned when the key exists. A missing
            // "serialno" leaves SN at the model's default instead of writing null.
            if (infos.ContainsKey("serialno"))
            {
                rescueDeviceInfo.SN = infos["serialno"];
            }
            rescueDeviceInfo.Brand = "Pritatro";
            return rescueDeviceInfo;
        }

        /// <summary>
        /// ModelFastbootParamsReadCheck
        /// </summary>
        public bool ModelFastbootParamsReadCheck(Dictionary<string, string> checkModel, out string result)
        {
            result = null;
            // The first entry whose value is null, empty or "unknown" (in any case) stops the
            // scan. Its key is returned in result. For example, {"sku":"X1","imei":"Unknown"}
            // gives false with result "imei". Which failure is reported first follows the
            // dictionary's enumeration order.
            foreach (KeyValuePair<string, string> item in checkModel)
            {
                if (string.IsNullOrEmpty(item.Value) || "unknown".Equals(item.Value, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    result = item.Key;
                    return false;
                }
            }
            return true;
        }

        public bool ModelFastbootParamsReadCheck(RescueDeviceInfoModel rescueInfo, out string result, string platform, bool more10)
        {
            // The checks run in a fixed order, so result names only the first failing field. The
            // "unknown" checks come first and set result. The later emptiness checks return false
            // with result still null.
            result = null;
            if ("unknown".Equals(rescueInfo?.ModelName, System.StringComparison.CurrentCultureIgnoreCase))
            {
                result = "sku";
                return false;
            }

            if ("unknown".Equals(rescueInfo?.FingerPrint, System.StringComparison.CurrentCultureIgnoreCase))
            {
                result = "ro.build.fingerprint";
                return false;
            }

            // This "unknown" check is not waived by more10. Only the later blank check on
            // BlurVersion is.
            if ("unknown".Equals(rescueInfo?.BlurVersion, System.StringComparison.CurrentCultureIgnoreCase))
            {
                result = "ro.build.version.full";
                return false;
            }

            if ("unknown".Equals(rescueInfo?.RoCarrier, System.StringComparison.CurrentCultureIgnoreCase))
            {
                result = "ro.carrier";
                return false;
            }

            // For the platform compared here, the baseband version is not required. Instead, a
            // non-empty SimCount is required, in the next block.
            if (!"Samsung".Equals(platform, System.StringComparison.CurrentCultureIgnoreCase))
            {
                if ("unknown".Equals(rescueInfo?.FSGVersion, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    result = "version-baseband";
                    return false;
                }
            }

            if ("Samsung".Equals(platform, System.StringComparison.CurrentCultureIgnoreCase))
            {
                if (string.IsNullOrEmpty(rescueInfo?.SimCount))
                {
                    return false;
                }
            }
            // A field that is blank or whitespace fails here without a key in result. Passing
            // more10 as true waives only the blank BlurVersion case. For example, with more10 true
            // and BlurVersion "", the method can still return true.
            if (string.IsNullOrWhiteSpace(rescueInfo.ModelName)
                || string.IsNullOrWhiteSpace(rescueInfo.FingerPrint)
                || (!more10 && string.IsNullOrWhiteSpace(rescueInfo.BlurVersion))
                || string.IsNullOrWhiteSpace(rescueInfo.RoCarrier)
                || (!"Samsung".Equals(platform, System.StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrWhiteSpace(rescueInfo.FSGVersion)))
            {
                return false;
            }
            return true;
        }
    }
}

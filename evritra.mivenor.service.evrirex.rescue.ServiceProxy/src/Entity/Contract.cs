using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace evritra.mivenor.service.evrirex.rescue.Entity.Contract
{
    public class KeyValueModel
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class DeviceModelInfoModel
    {
        public string ModelName { get; set; }
        public string MarketName { get; set; }
        public string Recipe { get; set; }
        public string PlatForm { get; set; }
        /// <summary>Whether the model can be read in fastboot mode.</summary>
        public bool ReadSupport { get; set; }
    }

    public class DeviceModelInfoListModel
    {
        public List<DeviceModelInfoModel> ModelList { get; set; }
        public List<DeviceModelInfoModel> MoreModelList { get; set; }
    }

    public class HWCodeRequestModel
    {
        public string ModelName { get; set; }
    }

    public class HWCodeResponseModel
    {
        public string ModelName { get; set; }
        public List<string> HWCodes { get; set; }
    }

    public class ResourceRequestModel
    {
        public string modelName { get; set; }
        public string imei { get; set; }
        public string sn { get; set; }

        /// <summary>The selected parameters, sent as the request body.</summary>
        public Dictionary<string, string> ParamsMapping { get; } = new Dictionary<string, string>();

        [JsonIgnore]
        public string RequestParams => JsonConvert.SerializeObject(ParamsMapping.OrderBy(p => p.Key).ToDictionary(p => p.Key, p => p.Value));

        public void AddParameter(string key, string value) { ParamsMapping[key] = value; }

        public void RemoveParameter(string key) { ParamsMapping.Remove(key); }

        public string GetParameter(string key) { return ParamsMapping.TryGetValue(key, out string value) ? value : null; }

        public void Clear() { ParamsMapping.Clear(); }
    }

    public class EvritraResourceRequestModel : ResourceRequestModel { }

    public class MotoResourceRequestModel : ResourceRequestModel { }

    public class ResourceModel
    {
        public string Name { get; set; }
        public string URI { get; set; }
        public string MD5 { get; set; }
        public string Type { get; set; }
        public bool UnZip { get; set; }
    }

    public class ParamPropertyModel
    {
        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
    }

    public class ResourceResponseModel
    {
        public string Brand { get; set; }
        public string ModelName { get; set; }
        public string HWCode { get; set; }
        public string RecipeResource { get; set; }
        public ResourceModel RomResource { get; set; }
        public ResourceModel ToolResource { get; set; }
        public ResourceModel IconResource { get; set; }
        public ResourceModel CountryCode { get; set; }
        public ParamPropertyModel ParamProperty { get; set; }
        public List<string> ParamValues { get; set; }
    }

    public class RescueDeviceInfoModel
    {
        public string Brand { get; set; }
        public string ModelName { get; set; }
        public string HWCode { get; set; }
        public string Version { get; set; }
        public string Memory { get; set; }
        public string SimCount { get; set; }
        public string Country { get; set; }
        public string IMEI { get; set; }
        public string SN { get; set; }
        public string FSGVersion { get; set; }
        public string FingerPrint { get; set; }
        public string RoCarrier { get; set; }
        public string BlurVersion { get; set; }
        public string SoftwareVersion { get; set; }
        public string Carrier { get; set; }
        public bool RescueResult { get; set; }
        public string RescueTime { get; set; }
        public string category { get; set; }
        public bool automatched { get; set; }
        public string errorMsg { get; set; }
        public string userName { get; set; }
        public string clientUuid { get; set; }
        public int romMatchType { get; set; }
    }

    public class StepTipsResponseModel
    {
        public string TipsKey { get; set; }
        public string TipsTitle { get; set; }
        public string TipsContent { get; set; }
    }

    public class HelpPromptRequestModel
    {
        public string GroupName { get; set; }
    }

    public class HelpPromptResponseModel
    {
        public string Title { get; set; }
        public string Content { get; set; }
    }

    public class HelpPromptResponseListModel
    {
        public string GroupName { get; set; }
        public List<HelpPromptResponseModel> Prompts { get; set; }
    }
}

using System.Collections.Generic;
using evritra.mivenor.service.common.webservices.Content;
using evritra.mivenor.service.common.webservices.Services;
using evritra.mivenor.service.common.utilities;
using System.Threading;
using evritra.mivenor.service.common.webservices;
using evritra.mivenor.service.framework.services.Model;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using Newtonsoft.Json.Linq;
using evritra.mivenor.service.evrirex.flash.common.Services;
using evritra.mivenor.service.evrirex.hostproxy;

namespace evritra.mivenor.service.evrirex.rescue.ServiceProxy
{
    /// <summary>
    /// Client for the repair tool's web service. Each call resolves its endpoint from configuration
    /// and sends the request through the base class Do/Work pair.
    /// </summary>
    public class WebServiceProxy : BaseService
    {

        private static WebServiceProxy _webServiceProxy;
      
        private string webApiBaseUrl = string.Empty;
        
        private WebServiceProxy()
        {
            webApiBaseUrl = evritra.mivenor.service.common.utilities.Configurations.ServiceInterfaceUrl;
        }
      
        /// <summary>
        /// Created lazily on first access. The service base URL is read once, in the constructor.
        /// </summary>
        public static WebServiceProxy SingleInstance
        {
            get
            {
                if (_webServiceProxy == null)
                {
                    _webServiceProxy = new WebServiceProxy();
                }
                return _webServiceProxy;
            }
        }
       
        public object GetCategoryBrands()
        {
            // The endpoint is looked up by configuration key on every call, so configuration
            // changes apply to the next request.
            string url = evritra.mivenor.service.evrirex.flash.common.Services.Configurations.GetConfig("webservice_rescue_categorybrand");
            return this.Do((parameter) => Work(parameter, url));
        }
        
        public List<KeyValueModel> GetAllBrands(string category)
        {
            string url = evritra.mivenor.service.evrirex.flash.common.Services.Configurations.GetConfig("webservice_rescue_brands");
            Dictionary<string, string> keys = new Dictionary<string, string>();
            keys.Add("category",category);
           var data =this.Do((parameter) => Work(parameter, url), keys);

            // A null response from Do is passed back as null rather than deserialized.
            if (data == null)
                return null;
            return JsonHelper.DeserializeJson2Object<List<KeyValueModel>>(data.ToString());
        }
      
        /// <summary>
        /// Uses the same model-list endpoint and response type as GetDeviceModelByBrand.
        /// </summary>
        public DeviceModelInfoListModel GetProducts(object parameters)
        {
            string url = evritra.mivenor.service.evrirex.flash.common.Services.Configurations.GetConfig("webservice_rescuemodellist");
            var data = this.Do((parameter) => Work(parameter, url), parameters);

            if (data == null)
                return null;
            return JsonHelper.DeserializeJson2Object<DeviceModelInfoListModel>(data.ToString());
        }
      
        public DeviceModelInfoListModel GetModelNameList()
        {
            string url = evritra.mivenor.service.evrirex.flash.common.Services.Configurations.GetConfig("webservice_modelname");
            var data = this.Do((parameter) => Work(parameter, url));

            if (data == null)
                return null;
            return JsonHelper.DeserializeJson2Object<DeviceModelInfoListModel>(data.ToString());
        }
      
        public DeviceModelInfoListModel GetDeviceModelByBrand( object  aparams)
        {
            var data = this.Do((parameter) =>
            {
                string url = evritra.mivenor.service.evrirex.flash.common.Services.Configurations.GetConfig("webservice_rescuemodellist");
                return Work(parameter, url);
            }, aparams);
            
            if (data == null)
                return null;
            return JsonHelper.DeserializeJson2Object<DeviceModelInfoListModel>(data.ToString());
        }
      
        /// <summary>
        /// Tries the recipe request up to four times before giving up. waitCount starts at 3 and
        /// the loop runs while the pre-decremented value is at least 0, so attempts happen with
        /// waitCount 3, 2, 1 and 0. A null result after the last try returns null.
        /// </summary>
        public DeviceModelInfoModel GetRescueRecipeContent(object modelname)
        {
            object data = null;
            int waitCount = 3;
            do
            {
                data = this.Do((parameter) =>
                {
                    // The URL is resolved inside the delegate, so it is looked up again on each
                    // attempt.
                    string url = evritra.mivenor.service.evrirex.flash.common.Services.Configurations.GetConfig("webservice_rescuerecipe");
                    return Work(parameter, url);
                },modelname,0);
                if (data != null)
                    break;
                // The predicate never becomes true, so this always waits the full 50 ms before the
                // next attempt.
                SpinWait.SpinUntil(() => { return false; }, 50);
            }
            while (--waitCount >= 0);

            if (data == null)
                return null;
            return JsonHelper.DeserializeJson2Object<DeviceModelInfoModel>(data.ToString());
        }
      
        public HWCodeResponseModel GetHWCodeList(HWCodeRequestModel parameter)
        {
            return  Do(p => {
                string url = evritra.mivenor.service.evrirex.flash.common.Services.Configurations.GetConfig("webservice_hwcode");
                return Work(p, url);
            },parameter).ToObject<HWCodeResponseModel>();
        }
        
        /// <summary>
        /// The status code returned through code is discarded. Callers get only the raw response
        /// object.
        /// </summary>
        public object SyncRescueFlashInfo(RescueDeviceInfoModel parameter)
        {
            string code;
           return  Do(p => { 
                string url = evritra.mivenor.service.evrirex.flash.common.Services.Configurations.GetConfig("webservice_syncRescueInfo");
                return Work(p, url);
            }, parameter, true, out code);
        }

        public ResourceResponseModel GetEvritraResources(EvritraResourceRequestModel parameter)
        {
            return Do(p => {
                string url = evritra.mivenor.service.evrirex.flash.common.Services.Configurations.GetConfig("webservice_lenovoresources");
                return Work(p, url);
            }, parameter).ToObject<ResourceResponseModel>();
        }

        public ResourceResponseModel GetMotoResources(MotoResourceRequestModel parameter)
        {
            return Do(p => {
                string url = evritra.mivenor.service.evrirex.flash.common.Services.Configurations.GetConfig("webservice_motoresources");
                return Work(p, url);
            }, parameter).ToObject<ResourceResponseModel>();
        }
        /// <summary>
        /// When fastboot is false, the request goes to the configured resources endpoint with the
        /// deserialized RequestParams. When fastboot is true, the body and URL are replaced with a
        /// firmware auto-match request built from the same parameter object.
        /// </summary>
        public ResourceResponseModel GetRescueResources(ResourceRequestModel parameter, bool fastboot,  out string code)
        {
            // The username is added to the parameter before RequestParams is deserialized into the
            // request body.
            parameter.AddParameter("username",HostProxy.User.user.UserName);
            var param = JsonHelper.DeserializeJson2Object<object>(parameter.RequestParams);
            return Do(p => {
                // Starts as the deserialized request. It is swapped for the auto-match JSON only
                // in the fastboot branch.
                object outInfo = p;
                string url = evritra.mivenor.service.evrirex.flash.common.Services.Configurations.GetConfig("webservice_resources");

                if (fastboot)
                {
                    JObject json = new JObject();
                    json.Add("modelName",parameter.modelName);
                    json.Add("imei", parameter.imei);
                    json.Add("sn", parameter.sn);
                    // The auto-match body carries the username itself because it does not reuse
                    // the deserialized RequestParams.
                    json.Add("username", HostProxy.User.user.UserName);

                    Dictionary<string,string> aparams = new Dictionary<string, string>();
                    foreach (KeyValuePair<string, string> item in  parameter.ParamsMapping)
                    {
                        // Empty or null values are still sent, with a placeholder. simCount gets
                        // "Lack" and every other key gets "-1". For example, a mapping of
                        // {simCount:"", ram:""} is sent as {simCount:"Lack", ram:"-1"}.
                        if (string.IsNullOrEmpty(item.Value))
                        {
                            string val = "-1";
                            if (item.Key == "simCount") 
                            {
                                val = "Lack";
                            }
                            aparams.Add(item.Key,val);
                        }
                        else
                            aparams.Add(item.Key, item.Value);
                    }

                    json.Add("params",JObject.FromObject(aparams));
                  
                    // The fastboot request uses the fixed auto-match endpoint instead of the
                    // configured resources URL.
                    url = evritra.mivenor.service.common.webservices.Content.StaticResource.WebAPI.RESUCE_AUTOMATCH_GETROM;
                    outInfo = json;
                }

                return Work(outInfo, url);
            }, param, false, out code).ToObject<ResourceResponseModel>();
        }

        /// <summary>
        /// A null aParams is passed to Do as is.
        /// </summary>
        public List<StepTipsResponseModel> GetStepTips(object aParams = null)
        {
            return Do(p => {
                string url = evritra.mivenor.service.evrirex.flash.common.Services.Configurations.GetConfig("webservice_stepTips");
                return Work(p, url);
            },aParams).ToObject<List<StepTipsResponseModel>>();
        }

       
        public HelpPromptResponseListModel GetHelp(string group)
        {
            // The help request carries only the group name.
            HelpPromptRequestModel model = new HelpPromptRequestModel();
            model.GroupName = group;
            return Do(p => {
                string url = evritra.mivenor.service.evrirex.flash.common.Services.Configurations.GetConfig("webservice_help");
                return Work(p, url);
            }, model).ToObject<HelpPromptResponseListModel>();
        }
    }
}

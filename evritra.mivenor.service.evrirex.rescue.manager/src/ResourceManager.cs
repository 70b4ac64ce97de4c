/*
 * Forwards rescue-related queries to the shared WebServiceProxy instance and returns its results
 * unchanged. It is reached through a lazily created single instance. Several methods first pack
 * their arguments into a dictionary under fixed key names before calling the proxy. The instance
 * also holds a string-keyed Cache that GetFilePath reads but never fills, so entries must be added
 * by callers through the Cache property before a lookup can succeed.
 */
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using evritra.mivenor.service.evrirex.rescue.ServiceProxy;
using System;
using System.Collections.Generic;

namespace evritra.mivenor.service.evrirex.rescue.manager
{
    public class ResourceManager
    {
        /// <summary>
        /// 单例对象.
        /// </summary>
        static ResourceManager _resourceManager;
        /// <summary>
        /// 资源缓存
        /// </summary>
        public Dictionary<string, object> Cache { get; private set; }
        /// <summary>
        /// Private so that instances come only from SingleInstance; Cache starts empty.
        /// </summary>
        private ResourceManager()
        {
            Cache = new Dictionary<string, object>();
        }
        /// <summary>
        /// SingleInstance.
        /// </summary>
        public static ResourceManager SingleInstance
        {
            get
            {
                // The first access creates the instance and later accesses return that same
                // object, so every caller shares one Cache.
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager();
                }
                return ResourceManager._resourceManager;
            }
        }
        /// <summary>
        /// 获取机型品牌列表
        /// </summary>
        public List<KeyValueModel> GetAllBrands(string category)
        {
            return WebServiceProxy.SingleInstance.GetAllBrands(category);
        }
        /// <summary>
        /// 获取分类及品牌信息
        /// </summary>
        public object GetCategoryBrands()
        {
            return WebServiceProxy.SingleInstance.GetCategoryBrands();
        }
        /// <summary>
        /// 获取机型列表
        /// </summary>
        public DeviceModelInfoListModel GetProducts(string category, string brand, string country)
        {
            // Add puts the arguments under the keys "category", "brand" and "country"; a null
            // argument is stored as a null value rather than rejected.
            Dictionary<string, string> parameter = new Dictionary<string, string>();
            parameter.Add("category", category);
            parameter.Add("brand", brand);
            parameter.Add("country", country);
            return WebServiceProxy.SingleInstance.GetProducts(parameter);
        }
        /// <summary>
        /// 获取机型列表
        /// </summary>
        public DeviceModelInfoListModel GetDeviceModelInfoList()
        {
            return WebServiceProxy.SingleInstance.GetModelNameList();
        }
        /// <summary>
        /// 获取机型列表
        /// </summary>
        public DeviceModelInfoListModel GetDeviceModelByBrand(object category, object brand, object product)
        {
            // Values are typed object here, and the product argument is sent under the key
            // "marketName" rather than "product".
            Dictionary<string, object> parameter = new Dictionary<string, object>();
            parameter.Add("category", category);
            parameter.Add("brand", brand);
            parameter.Add("marketName", product);
            return WebServiceProxy.SingleInstance.GetDeviceModelByBrand(parameter);
        }
        /// <summary>
        /// 获取救砖配方内容
        /// </summary>
        public DeviceModelInfoModel GetRescueRecipeContent(string modelname)
        {
            Dictionary<string, string> parameter = new Dictionary<string, string>();
            // A null or empty modelname leaves the key out, so the proxy receives an empty
            // dictionary rather than an empty model name.
            if (!string.IsNullOrEmpty(modelname))
            {
                parameter.Add("modelName", modelname);
            }
            return WebServiceProxy.SingleInstance.GetRescueRecipeContent(parameter);
        }
        public HWCodeResponseModel GetHWCodeList(string modelName)
        {
            // Wraps the bare name in the request model the proxy expects.
            return WebServiceProxy.SingleInstance.GetHWCodeList(new HWCodeRequestModel { ModelName = modelName });
        }
        /// <summary>
        /// 获取救砖资料
        /// </summary>
        public ResourceResponseModel GetEvritraRescueResources(EvritraResourceRequestModel parameter)
        {
            return WebServiceProxy.SingleInstance.GetEvritraResources(parameter);
        }

        /// <summary>
        /// 获取救砖资料
        /// </summary>
        public ResourceResponseModel GetMotoRescueResources(MotoResourceRequestModel parameter)
        {
            return WebServiceProxy.SingleInstance.GetMotoResources(parameter);
        }


        public ResourceResponseModel GetRescueResources(ResourceRequestModel parameter,out  string code,bool fastboot=false)
        {
            // The proxy takes fastboot before the out parameter, so the argument order differs
            // from this method's signature; code is assigned by the proxy.
            return WebServiceProxy.SingleInstance.GetRescueResources(parameter, fastboot, out code);
        }
        public List<StepTipsResponseModel> GetStepTips()
        {
            // Passes null, whereas the overload below passes an empty dictionary when no key is
            // given.
            return WebServiceProxy.SingleInstance.GetStepTips(null);
        }
        public List<StepTipsResponseModel> GetStepTips(string tipskey)
        {
            Dictionary<string, string> parameter = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(tipskey))
            {
                // The tips key is sent under the same "modelName" key used for recipe content.
                parameter.Add("modelName", tipskey);
            }
            return WebServiceProxy.SingleInstance.GetStepTips(parameter);
        }
        public HelpPromptResponseListModel GetHelp(string group) {
            return WebServiceProxy.SingleInstance.GetHelp(group);
        }
        public string GetFilePath(string fileName, string useCase, string deviceID)
        {
            // Only fileName is used for the lookup; a missing key returns string.Empty, and a
            // stored null also yields string.Empty through Convert.ToString.
            if (Cache.ContainsKey(fileName))
            {
                return Convert.ToString(Cache[fileName]);
            }
            else
            {
                return string.Empty;
            }
        }

    }
}

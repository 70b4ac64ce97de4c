/*
 * Runs the rescue resource-matching flow as a chain of steps. A product selection loads the model
 * step. A model selection installs a driver, then either starts a fastboot read (when the model
 * supports reading) or queries ResourceManager. A query may ask for one more parameter, which adds
 * a dynamic ResourceMatchingStepViewModel to ResourceConditionSteps, linked to the previous one
 * through LastStep and NextStep. Each step writes its choice into the shared ResourceParams, while
 * BaseResourceParams holds brand and category. When a ROM resource is found, the host raises
 * ConditionMatched with the response. Collection and visibility changes are marshalled through
 * HostProxy.CurrentDispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json.Linq;
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.evrirex.flash.common;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using evritra.mivenor.service.evrirex.rescue.manager;
using evritra.mivenor.service.evrirex.rescue.Unity;

namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class ResourceMatchingStepHostViewModel : RescueStepViewModel
    {
        private UpdateMainViewModel m_mainViewModel;
        /// <summary>
        /// The product step writes into BaseResourceParams, while the model step and all later
        /// steps write into ResourceParams. Subscribing here means each step's outcome drives the
        /// next stage.
        /// </summary>
        public ResourceMatchingStepHostViewModel(UpdateMainViewModel mainViewModel)
        {
            m_mainViewModel = mainViewModel;
            this.ResourceParams = new ResourceRequestModel();
            this.BaseResourceParams = new ResourceRequestModel();
            this.ProductStepViewModel = new ProductStepViewModel(m_mainViewModel);
            this.ProductStepViewModel.Initialize(this.BaseResourceParams);
            this.ProductStepViewModel.ConditionMatched += ProductStepViewModel_ConditionMatched;
            this.ProductStepViewModel.ConditionUnmatched += ProductStepViewModel_ConditionUnmatched;
            this.DeviceModelStepViewModel = new ModelNameStepViewModel(m_mainViewModel);
            this.DeviceModelStepViewModel.Initialize(this.ResourceParams);
            this.DeviceModelStepViewModel.ConditionMatched += DeviceModelStepViewModel_ConditionMatched;
            this.DeviceModelStepViewModel.ConditionUnmatched += DeviceModelStepViewModel_ConditionUnmatchedEx;
            this.ResourceConditionSteps = new ObservableCollection<ResourceMatchingStepViewModel>();
        }

        /// <summary>
        /// Tears down every dynamic step and clears the request parameters, then resets the model
        /// step on the UI thread so its list no longer reflects the old product.
        /// </summary>
        void ProductStepViewModel_ConditionUnmatched(object sender, EventArgs e)
        {
            this.Reset();
            HostProxy.CurrentDispatcher?.Invoke(new Action(() =>
            {
                DeviceModelStepViewModel.Reset();
            }));
        }
        /// <summary>
        /// The selected item's Tag is another list item whose Tag holds the product's models,
        /// either as a List&lt;DeviceModelInfoModel&gt; or as a JToken. The JToken case is
        /// deserialized from its JSON text before the model step is loaded with the list.
        /// </summary>
        void ProductStepViewModel_ConditionMatched(object sender, ConditionMatchedEventArgs e)
        {
            this.Reset();
            ListBoxItemViewModel vm = (e.Content as ListBoxItemViewModel).Tag as ListBoxItemViewModel;
            List<DeviceModelInfoModel> models = vm.Tag as List<DeviceModelInfoModel>;
            if (vm.Tag is JToken)
            {
                models = JsonHelper.DeserializeJson2List<DeviceModelInfoModel>(vm.Tag.ToString());
            }
            this.DeviceModelStepViewModel.LoadDatasAsync(new object[] { models });
        }

        /// <summary>
        /// parameter[0] is a dash-separated group name with at least three segments:
        /// "x-Motorola-Phone" gives platForm "Motorola" and category "Phone". parameter[1] may be a
        /// dictionary carrying an optional "modelName" entry.
        /// </summary>
        protected override void LoadDatasAsyncTaskProcesser(params object[] parameter)
        {

            this.Reset();
            string groupName = parameter[0].ToString();

            Dictionary<string, string> modelValues = parameter[1] as Dictionary<string, string>;
            String modelName = null;
            if (modelValues != null && modelValues.ContainsKey("modelName"))
            {
                modelName = modelValues["modelName"];
            }

            string[] splitGName = groupName.Split('-');

            string category = splitGName[2];
            string platForm = splitGName[1];
            string productComboxMarkwaterString = string.Empty;
            String modelNameComboxMarkwaterString = string.Empty;
            // For Motorola phones the first combo box lists model names and the second lists SKU
            // model numbers. Every other group lists product names, then model names.
            if ("Phone".Equals(category) && "Motorola".Equals(platForm))
            {
                productComboxMarkwaterString = "Model Name, you can input to search";
                modelNameComboxMarkwaterString = "Model number, you can input to search (SKU)";
            }
            else
            {
                productComboxMarkwaterString = "Product name, you can input to search";
                modelNameComboxMarkwaterString = "Model Name, you can input to search";
            }
            // Invoke is synchronous, so both steps are reset and relabelled before the product
            // list starts loading.
            HostProxy.CurrentDispatcher?.Invoke(new Action(() =>
            {
                this.ProductStepViewModel.Reset();
                this.ProductStepViewModel.ComboBoxWatermark = productComboxMarkwaterString;
                this.DeviceModelStepViewModel.Reset();
                this.DeviceModelStepViewModel.ComboBoxWatermark = modelNameComboxMarkwaterString;
            }));
            // These two values are also the prefix of the cache key in LoadRescueResources, so a
            // different brand or category never reuses a cached response.
            this.BaseResourceParams.AddParameter("brandValue", platForm);
            this.BaseResourceParams.AddParameter("category", category);
            this.ProductStepViewModel.LoadDatasAsync(category, platForm, modelName);

        }

        /// <summary>
        /// Request parameters collected by the model step and by each dynamic step. They are
        /// cleared whenever the model selection is undone.
        /// </summary>
        public ResourceRequestModel ResourceParams
        {
            get;
            private set;
        }

        public ResourceRequestModel BaseResourceParams
        {
            get;
            private set;
        }

        public ResourceResponseModel ResourceResponse
        {
            get;
            private set;
        }

        #region Properties Steps
        public ModelNameStepViewModel DeviceModelStepViewModel
        {
            get;
            set;
        }
        public ProductStepViewModel ProductStepViewModel
        {
            get;
            set;
        }

        public FastbootReadStepViewModel FastbootReadStepViewModel
        {
            get;
            set;
        }
        /// <summary>
        /// Tail of the dynamic step chain. A newly created step is linked as this step's NextStep
        /// and then becomes the tail.
        /// </summary>
        public ResourceMatchingStepViewModel LastStep { get; set; }

        /// <summary>
        /// Dynamic steps shown in the UI. They are added, removed and cleared only inside
        /// dispatcher calls.
        /// </summary>
        public ObservableCollection<ResourceMatchingStepViewModel> ResourceConditionSteps
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Platform of the selected model. It decides the MTK driver and is passed to the fastboot
        /// read.
        /// </summary>
        public string _PlatForm
        {
            get;
            set;
        }

        /// <summary>
        /// Runs off the UI thread. Driver choice: a model with ReadSupport gets FASTBOOT; otherwise
        /// a platform equal to "MTK" (ignoring case) gets MTK; anything else keeps FTDI. The driver
        /// is installed before the fastboot read or the resource query starts.
        /// </summary>
        void DeviceModelStepViewModel_ConditionMatched(object sender, ConditionMatchedEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                DeviceModelInfoModel modelInfo = (e.Content as ListBoxItemViewModel).Tag as DeviceModelInfoModel;
                DeviceModelStepViewModel.IsDataLoading = true;
                _PlatForm = modelInfo.PlatForm;
                DriverType driverType = DriverType.FTDI;
                if (modelInfo.ReadSupport)
                {
                    driverType = DriverType.FASTBOOT;
                }
                else
                {
                    if ("MTK".Equals(_PlatForm, StringComparison.CurrentCultureIgnoreCase))
                    {
                        driverType = DriverType.MTK;
                    }
                }
                DriverInstall(driverType);
                if (modelInfo.ReadSupport)
                {
                    this.LoadFastbootInfos(modelInfo.ModelName);
                }
                else
                {
                    this.ReadNotSupportResourcesMatching(sender);
                }
                DeviceModelStepViewModel.IsDataLoading = false;
            }
         );
        }

        void DeviceModelStepViewModel_ConditionUnmatchedEx(object sender, System.EventArgs e)
        {
            DeviceModelStepViewModel_ConditionUnmatched(sender, e);
        }

        /// <summary>
        /// Unsubscribes and disposes every dynamic step before clearing the collection, so a
        /// discarded step can no longer call back into the host. It then drops the fastboot step,
        /// empties ResourceParams and resets the following stage. Reset calls this with null event
        /// args, which are passed on as they are.
        /// </summary>
        void DeviceModelStepViewModel_ConditionUnmatched(object sender, EventArgs e)
        {
            HostProxy.CurrentDispatcher?.Invoke(new Action(() =>
            {
                foreach (var item in ResourceConditionSteps)
                {
                    item.ConditionMatched -= StepConditionMatchedHandler;
                    item.ConditionUnmatched -= StepConditionUnmatchedHandler;
                    item.Dispose();
                }
                ResourceConditionSteps.Clear();
            }));

            LastStep = null;
            if (FastbootReadStepViewModel != null)
            {
                FastbootReadStepViewModel.ConditionMatched -= FastbootReadStepViewModel_ConditionMatched;
                FastbootReadStepViewModel.ConditionUnmatched -= FastbootReadStepViewModel_ConditionUnmatched;
                FastbootReadStepViewModel.Dispose();
                FastbootReadStepViewModel = null;
            }
            if (this.ResourceParams != null)
            {
                this.ResourceParams.Clear();
            }
            if (NextStep != null)
            {
                NextStep.Reset();
            }
            this.OnConditionUnMatched(this, e);
        }

        /// <summary>
        /// A dynamic step has just added its value to ResourceParams, so querying again may yield
        /// the ROM or one more step.
        /// </summary>
        private void StepConditionMatchedHandler(object sender, ConditionMatchedEventArgs e)
        {
            this.ReadNotSupportResourcesMatching(sender);
        }

        /// <summary>
        /// When the deselected step has followers, they are removed and the step becomes the chain
        /// tail again, so the next query appends right after it. The unmatched event is raised in
        /// every case.
        /// </summary>
        private void StepConditionUnmatchedHandler(object sender, EventArgs e)
        {
            ResourceMatchingStepViewModel vm = sender as ResourceMatchingStepViewModel;
            if (vm != null && vm.NextStep != null)
            {
                this.IterateRemove(vm);
                this.LastStep = vm;
                if (NextStep != null)
                {
                    NextStep.Reset();
                }
            }
            this.OnConditionUnMatched(this, new EventArgs());
        }

        /// <summary>
        /// Walks the NextStep links recursively and removes each follower. For A→B→C, calling this
        /// on A removes B, then C, and stops at C, whose NextStep is null. The links themselves are
        /// left in place.
        /// </summary>
        public void IterateRemove(ResourceMatchingStepViewModel step)
        {
            if (step == null || step.NextStep == null) return;
            HostProxy.CurrentDispatcher?.Invoke(new Action(() =>
            {
                this.ResourceConditionSteps.Remove(step.NextStep as ResourceMatchingStepViewModel);
            }));
            IterateRemove(step.NextStep as ResourceMatchingStepViewModel);
        }

        /// <summary>
        /// Shown while a fastboot read runs; hidden again when that read matches or fails.
        /// </summary>
        private System.Windows.Visibility romLoadingVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility RomLoadingVisibility
        {
            get
            {
                return romLoadingVisibility;
            }
            set
            {
                romLoadingVisibility = value;
                this.OnPropertyChanged("RomLoadingVisibility");
            }
        }

        /// <summary>
        /// Hides the loading indicator and shows the fastboot failure message. The model step is
        /// reset only when the dialog returns 1.
        /// </summary>
        void FastbootReadStepViewModel_ConditionUnmatched(object sender, EventArgs e)
        {
            HostProxy.CurrentDispatcher?.Invoke(new Action(() =>
            {
                this.RomLoadingVisibility = Visibility.Collapsed;
            }));
            if (Messagebox.Instance.MessageBox(string.Empty, StaticResourceContent.SingleInstance.RESUCE_FASTBOOT_CONDITION_UNMATCHED, evritra.mivenor.service.framework.smartdevice.ButtonStyle.SnBtn, new string[] { "OK" }, string.Empty, false) == 1)
            {
                HostProxy.CurrentDispatcher?.Invoke(new Action(() =>
                {
                    DeviceModelStepViewModel.Reset();
                }));
            }
        }

        /// <summary>
        /// Queries with the flag set to true and without the cache. The result is used only when it
        /// carries a ROM resource; otherwise the failure message is shown and the main view model
        /// is reset.
        /// </summary>
        void FastbootReadStepViewModel_ConditionMatched(object sender, ConditionMatchedEventArgs e)
        {
            ResourceRequestModel requestModel = this.ResourceParams;
            string triggerType;
            ResourceResponseModel rep = ResourceManager.SingleInstance.GetRescueResources(requestModel, out triggerType, true);
            HostProxy.CurrentDispatcher?.Invoke(new Action(() =>
            {
                this.RomLoadingVisibility = Visibility.Collapsed;
            }));
            if (rep != null && rep.RomResource != null)
            {
                this.OnConditionMatched(this, new ConditionMatchedEventArgs(rep, triggerType, e.extraData));
            }
            else
            {
                GetResourceConfigFailedTips(true);
            }
        }

        /// <summary>
        /// Has three outcomes. A null response means the device is unsupported. A response with
        /// neither ParamProperty nor ParamValues is final. Any other response adds a step asking
        /// for the next parameter. In every outcome, the step that triggered the query, if any,
        /// stops showing its loading state.
        /// </summary>
        private void ReadNotSupportResourcesMatching(object sender)
        {
            ResourceRequestModel requestModel = this.ResourceParams;
            ResourceResponseModel resources = LoadRescueResources(requestModel);
            ResourceMatchingStepViewModel sourceStepViewModel = null;
            if (sender != null && sender is ResourceMatchingStepViewModel)
            {
                sourceStepViewModel = sender as ResourceMatchingStepViewModel;
            }

            if (resources != null)
            {
                if (resources.ParamProperty == null && resources.ParamValues == null)
                {
                    if (UpdateMainViewModel.ManualSeted)
                    {
                        UpdateMainViewModel.ManualSeted = false;
                    }

                    // The final case raises ConditionMatched even when RomResource is null. In
                    // that case the failure tips have already reset the main view model, and
                    // deviceInfo stays null.
                    RescueDeviceInfoModel deviceInfo = null;
                    if (resources.RomResource == null)
                    {
                        GetResourceConfigFailedTips(false);
                    }
                    else
                    {
                        //判断是否Android ROM 同步信息
                        SyncRescueFlashInfo infoSync = new SyncRescueFlashInfo();
                        deviceInfo = infoSync.GetRescueFlashInfo(requestModel, resources);
                    }
                    this.OnConditionMatched(this, new ConditionMatchedEventArgs(resources, "", deviceInfo));
                    if (sourceStepViewModel != null)
                    {
                        sourceStepViewModel.IsDataLoading = false;
                    }
                }
                else
                {
                    // The step's watermark comes from PropertyName and its ParameterKey from
                    // PropertyValue. Invoke is synchronous, so step is assigned before it is used
                    // below.
                    ResourceMatchingStepViewModel step = null;
                    string txtEmptyTips = resources.ParamProperty != null ? resources.ParamProperty.PropertyName : string.Empty;
                    HostProxy.CurrentDispatcher?.Invoke(new Action(() =>
                    {
                        step = ResourceMatchingStepViewModelFactory.Create(resources.ParamProperty?.PropertyValue, txtEmptyTips);
                        this.ResourceConditionSteps.Add(step);
                    }));
                    // Sharing ResourceParams as the Tag lets the step add or remove its own
                    // parameter when its selection changes.
                    step.Tag = this.ResourceParams;
                    step.ConditionMatched += StepConditionMatchedHandler;
                    step.ConditionUnmatched += StepConditionUnmatchedHandler;
                    string initData = null;
                    // After a manual setup, the value stored in InitDataMap for this property is
                    // passed as the step's initial selection.
                    if (UpdateMainViewModel.ManualSeted && UpdateMainViewModel.InitDataMap != null && resources.ParamProperty != null && UpdateMainViewModel.InitDataMap.ContainsKey(resources.ParamProperty.PropertyValue))
                    {
                        initData = UpdateMainViewModel.InitDataMap[resources.ParamProperty.PropertyValue];
                    }
                    step.LoadDatasAsync(new object[] { resources.ParamValues, resources.ParamProperty?.PropertyValue, initData });

                    if (this.LastStep != null)
                    {
                        this.LastStep.NextStep = step;
                    }
                    this.LastStep = step;

                    if (sourceStepViewModel != null)
                    {
                        sourceStepViewModel.IsDataLoading = false;
                    }
                }
            }
            else
            {
                UpdateMainViewModel.ManualSeted = false;
                if (sourceStepViewModel != null)
                {
                    sourceStepViewModel.IsDataLoading = false;
                }
                Messagebox.Instance.MessageBox(string.Empty, "This device is not supported.", evritra.mivenor.service.framework.smartdevice.ButtonStyle.SnBtn, new string[] { "OK" }, string.Empty, false);
            }
        }

        /// <summary>
        /// The key is the hash of the lower-cased base parameters joined with the current request
        /// parameters. Only non-null responses are cached, so a failed lookup is retried on the
        /// next call.
        /// </summary>
        ResourceResponseModel LoadRescueResources(ResourceRequestModel requestParams)
        {
            string key = (this.BaseResourceParams.RequestParams.ToLowerInvariant() + requestParams.RequestParams).GetHashCode().ToString();
            ResourceResponseModel rep = null;
            if (!this.Cache.ContainsKey(key))
            {
                string tri;
                rep = ResourceManager.SingleInstance.GetRescueResources(requestParams, out tri, false);
                if (rep != null)
                {
                    this.Cache.Add(key, rep);
                }
            }
            else
            {
                rep = this.Cache[key] as ResourceResponseModel;
            }
            return rep;
        }

        /// <summary>
        /// Picks the fastboot or the general message, shows it, then sends the main view model back
        /// to its not-started state.
        /// </summary>
        private void GetResourceConfigFailedTips(bool fastboot)
        {
            string strMsg = fastboot ? StaticResourceContent.SingleInstance.RESUCE_FASTBOOT_CONDITION_UNMATCHED_EX : StaticResourceContent.SingleInstance.RESUCE_CONDITION_UNMATCHED_EX;
            Messagebox.Instance.MessageBox(string.Empty, strMsg, evritra.mivenor.service.framework.smartdevice.ButtonStyle.SnBtn, new string[] { "OK" }, string.Empty, false);
            m_mainViewModel.ResetToNoStart();
        }
        /// <summary>
        /// Shows the loading indicator and creates a fresh fastboot step that writes into
        /// ResourceParams. It then runs the recipe for the current platform; the outcome arrives
        /// through the two fastboot handlers.
        /// </summary>
        private void ReadSupportResourcesMatching(string recipe)
        {

            HostProxy.CurrentDispatcher?.Invoke(new Action(() =>
            {
                RomLoadingVisibility = System.Windows.Visibility.Visible;
            }));

            FastbootReadStepViewModel = new FastbootReadStepViewModel(m_mainViewModel, this);
            FastbootReadStepViewModel.Tag = this.ResourceParams;
            FastbootReadStepViewModel.ConditionMatched += this.FastbootReadStepViewModel_ConditionMatched;
            FastbootReadStepViewModel.ConditionUnmatched += this.FastbootReadStepViewModel_ConditionUnmatched;
            FastbootReadStepViewModel.Run(recipe, _PlatForm);
        }

        /// <summary>
        /// Clears the dynamic steps, the fastboot step and ResourceParams, but leaves the product
        /// and model steps as they are.
        /// </summary>
        public override void Reset()
        {
            this.DeviceModelStepViewModel_ConditionUnmatched(this,null);
        }

        /// <summary>
        /// Also resets the model and product steps, returning the whole flow to its initial state.
        /// </summary>
        public void ResetAll()
        {
            this.Reset();
            DeviceModelStepViewModel.Reset();
            this.ProductStepViewModel.Reset();
        }

        /// <summary>
        /// When the recipe lookup returns null, the miss is logged and no fastboot read starts.
        /// </summary>
        private void LoadFastbootInfos(string modelName)
        {
            UpdateMainViewModel.CloseLoadingWindow();
            DeviceModelInfoModel model = ResourceManager.SingleInstance.GetRescueRecipeContent(modelName);
            if (model == null)
            {
                LogHelper.LogInstance.Info("get modelnme: " + modelName + " recipe content is null");
                return;
            }

            ReadSupportResourcesMatching(model.Recipe);
        }
        #region 安装指定驱动
        /// <summary>
        /// Installs the driver only when the check reports it missing, and logs any installer
        /// output.
        /// </summary>
        private static void DriverInstall(DriverType driverType)
        {
            if (!DriversHelper.CheckDriverInstall(driverType))
            {
                string output = null;
                DriversHelper.InstallInfDriver(driverType, out output);

                if (!String.IsNullOrEmpty(output))
                {
                    LogHelper.LogInstance.Info(output);
                }
            }
        }
        #endregion
    }
}

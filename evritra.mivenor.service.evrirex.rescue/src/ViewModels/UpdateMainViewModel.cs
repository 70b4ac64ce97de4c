/*
 * Drives the rescue screen's brand/category selection and hands the chosen item to the resource
 * matching step. That step is chained in the constructor to the download and rescuing steps. Load
 * runs two background tasks. One fills FlashCategorys from a cache or the server and then raises
 * loadbrandcategoryfinished. The other picks a category: from the navigation data, from a dialog
 * of the user's registered devices, or the first entry. SetDefaultBrandCategory polls that flag
 * before selecting, so selection never runs ahead of the list. The static InitDataMap carries
 * preset values into the matching step. It survives a selection change only while _ManualSetting
 * is set.
 */
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.common.webservices;
using evritra.mivenor.service.framework.download;
using evritra.mivenor.service.framework.lang;
using evritra.mivenor.service.framework.services.Device;
using evritra.mivenor.service.framework.smartdevice;
using evritra.mivenor.service.evrirex.flash.common;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.Controls;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using evritra.mivenor.service.evrirex.rescue.manager;
using evritra.mivenor.service.evrirex.rescue.service;
using evritra.mivenor.service.evrirex.rescue.ServiceProxy;
using evritra.mivenor.service.evrirex.rescue.Unity;
using evritra.mivenor.service.evrirex.rescue.Unity.Process;
using evritra.themes.generic;
using evritra.themes.generic.Command;
using evritra.themes.generic.Component;
using evritra.themes.generic.Controls;
using evritra.themes.generic.Controls.Windows;
using evritra.themes.generic.ViewModels;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DownloadStatus = evritra.mivenor.service.framework.download.DownloadUnity.DownloadStatus;

namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class UpdateMainViewModel : RescueStepViewModel
    {
        protected readonly FlashBusiness business = new FlashBusiness();

        public UpdateMainViewModel()
        {
            FlashCategorys = new ObservableCollection<KeyValueItemViewModel>();
            RescueTips = new ObservableCollection<OKCancelViewModel>();
            // The matching view model must exist before RescuingStepViewModel.Initialize receives
            // it. The NextStep links then chain matching to download to rescuing.
            this.ResourceMatchingStepViewModel = new ResourceMatchingStepHostViewModel(this);
            DownloadStepViewModel = new DownloadStepViewModel(this);
            DownloadStepViewModel.Initialize();
            RescuingStepViewModel = new RescuingStepViewModel(this);
            RescuingStepViewModel.Initialize(ResourceMatchingStepViewModel);
            this.ResourceMatchingStepViewModel.NextStep = DownloadStepViewModel;
            DownloadStepViewModel.NextStep = RescuingStepViewModel;
            HelpButtonClickCommand = new ReplayCommand(HelpButtonClickCommandHandler);
            MatchCommand = new ReplayCommand(MatchCommandHandler);
        }

        /// <summary>
        /// Set by the continuation of the category load whether that load succeeded or not. It is
        /// polled by SetDefaultBrandCategory on a worker thread, hence volatile.
        /// </summary>
        volatile bool loadbrandcategoryfinished;

        protected void Load(object data)
        {
            // The flag and the manual-setting marker are reset, and InitDataMap is replaced,
            // before either task starts. The tasks therefore see a fresh state for this load.
            this.loadbrandcategoryfinished = false;
            this._ManualSetting = false;
            InitDataMap = new Dictionary<string, string>();

            Task.Factory.StartNew(() =>
            {
                // The list is loaded only when it is empty. If it already has entries, the task
                // ends at once and the flag is raised immediately.
                if (FlashCategorys?.Count == 0)
                {
                    LoadDatasAsync();
                    LoadingTask.Wait();
                }
            }).ContinueWith((o) => { return loadbrandcategoryfinished = true; });

            Task.Factory.StartNew(() =>
            {
                // Navigation data takes priority over registered devices. The registered-device
                // dialog is tried only when no dictionary was passed in. When neither applies, the
                // first category is selected.
                DeviceModel model = ClickGotoRescue(data);
                if (model != null)
                {
                    AutoMatch(model, false);
                }
                else
                {
                    bool isRegister = CheckRegisterDevice();
                    if (!isRegister) { SetDefaultBrandCategory(null); }
                }
            }).ContinueWith((o) =>
            {
                // This is a fallback for every path that left nothing selected, such as a "-1"
                // pick in the registered-device dialog.
                if (SelectedItemCategoryCombo == null)
                {
                    SetDefaultBrandCategory(null);
                }
            });
        }

        private void AutoMatch(DeviceModel model, bool registerDevice)
        {
            // An id of "-1" from the device dialog only closes that dialog and selects nothing
            // here.
            if (model.id == "-1")
            {
                registerDevicesWindow?.Close();
            }
            else
            {
                // The next SelectedItemCategoryCombo assignment keeps InitDataMap instead of
                // clearing it, and the setter then turns this back off.
                this._ManualSetting = true;
                ManualSeted = true;
                ShowLoadingWindow(model, registerDevice);
            }
        }

        private DeviceModel ClickGotoRescue(object data)
        {
            if (data != null && data is Dictionary<string, string>)
            {
                // The incoming dictionary replaces the static map. The indexer throws
                // KeyNotFoundException if "brandValue", "category" or "modelName" is missing. The
                // same "modelName" value fills both model name fields.
                UpdateMainViewModel.InitDataMap = data as Dictionary<string, string>;
                DeviceModel model = new DeviceModel()
                {
                    Brand = InitDataMap["brandValue"],
                    Category = InitDataMap["category"],
                    ModelName = InitDataMap["modelName"],
                    TorlalioModelName = InitDataMap["modelName"],
                };
                return model;
            }

            return null;
        }

        private bool CheckRegisterDevice()
        {
            // The dialog is considered only while no product is selected and a user is signed in.
            if (ResourceMatchingStepViewModel.ProductStepViewModel.ComboBoxSelectedValue == null && HostProxy.User.user != null)
            {
                // Reads the registered models for the current user from the encrypted options file
                // through a JSONPath filter on userId.
                var job = FileHelper.ReadJtokenWithAesDecrypt<JArray>(Configurations.DefaultOptionsFileName, "$.devices[?(@.userId =='" + HostProxy.User.user.UserId + "')].registeredModels");
                List<DeviceModel> devices = JsonHelper.DeserializeJson2List<DeviceModel>(job?.ToString());
                if (devices != null && devices.Count > 0)
                {
                    // Registered devices are ignored unless the host is showing the plugin with
                    // this fixed ID. The ID is checked again inside the mask callback right before
                    // the modal dialog opens.
                    if (HostProxy.HostNavigation.CurrentPluginID != "8ab04aa975e34f1ca4f9dc3a81374e2c")
                    {
                        return false;
                    }
                    HostProxy.CurrentDispatcher?.Invoke(() =>
                    {
                        registerDevicesWindow = new EvritraWindow();
                        registerDevicesWindow.SizeToContent = SizeToContent.WidthAndHeight;
                        DeviceAutoMatchViewModel vm = new DeviceAutoMatchViewModel((o) =>
                        {
                            // Picking a device in the dialog runs AutoMatch with registerDevice
                            // true. A "-1" id just closes the dialog.
                            AutoMatch(o, true);
                        });
                        registerDevicesWindow.Content = new DeviceAutoMatchView()
                        {
                            DataContext = vm,
                        };

                        vm.LoadData(devices);

                        HostProxy.HostMaskLayerWrapper.New(registerDevicesWindow, showMask: true, centerOwner: false, locationType: WindowStartupLocation.CenterOwner, closeMaskOperation: HostMaskLayerWrapper.CloseMaskOperation.None).ProcessWithMask(() =>
                        {
                            if (HostProxy.HostNavigation.CurrentPluginID == "8ab04aa975e34f1ca4f9dc3a81374e2c")
                            {
                                registerDevicesWindow.ShowDialog();
                            }
                        });
                    });

                    // True means a dialog is being shown. Load then skips its immediate default
                    // selection and leaves the choice to the dialog's callback.
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Both windows are static, so every instance shares them. The static CloseLoadingWindow
        /// can close the loading window without a reference to the view model.
        /// </summary>
        private static AutoMatchLoadingWindow loadingWindow { get; set; }
        private static EvritraWindow registerDevicesWindow { get; set; }

        public DeviceAutoMatchViewModel deviceAutoMatchViewModel { get; private set; }

        private void ShowLoadingWindow(DeviceModel model, bool registerDevice)
        {
            HostProxy.CurrentDispatcher.Invoke(() =>
            {
                loadingWindow = new AutoMatchLoadingWindow();
                
                HostProxy.HostMaskLayerWrapper.New(loadingWindow, showMask: true, centerOwner: false, locationType: WindowStartupLocation.CenterOwner, closeMaskOperation: HostMaskLayerWrapper.CloseMaskOperation.None).ProcessWithMask(() =>
                {
                    // Init is async void and returns at its first await, so the modal loading
                    // dialog opens while the category is resolved on a worker thread. ShowDialog
                    // blocks until CloseLoadingWindow closes it.
                    this.Init(model, registerDevice);
                    registerDevicesWindow?.Close();
                    loadingWindow.ShowDialog();
                });
            });
        }

        private void LoadingWindow_Closed(object sender, EventArgs e)
        {
            // Assigning the current value to itself re-runs the setter. The matching step reloads
            // for the same item, and InitDataMap is cleared unless a manual setting is pending.
            this.SelectedItemCategoryCombo = this.SelectedItemCategoryCombo;
        }

        public Dictionary<string, string> autoManualDic { get; private set; }

        public void ShowNotSupport()
        {
            Messagebox.Instance.MessageBox(string.Empty, StaticResourceContent.SingleInstance.RESUCE_FASTBOOT_CONDITION_UNMATCHED, ButtonStyle.OK, new string[] { "OK" }, string.Empty, false);
            // After the message is dismissed, the selection goes back to the first category and
            // the matching step is reset.
            this.ResetToNoStart();
        }

        public static Dictionary<string, string> InitDataMap { get; private set; }

        private async void Init(DeviceModel selected, bool registerDevice)
        {
            // The worker yields "brandId-category", or null when either part is empty.
            // SetDefaultBrandCategory then runs on the UI thread after the await. A null result
            // falls back to the first category.
            SetDefaultBrandCategory(await Task.Factory.StartNew(() =>
            {
                string brandId = selected.Brand;
                string category = selected.Category;
                if (string.IsNullOrEmpty(brandId) || string.IsNullOrEmpty(category))
                {
                    return null;
                }

                string s = string.Join("-", "brandId", brandId, category);
                // For the "pritatro" brand, compared without regard to case, the TorlalioModelName
                // is used instead of ModelName.
                string modelName = "pritatro".Equals(brandId, StringComparison.CurrentCultureIgnoreCase) ? selected.TorlalioModelName : selected.ModelName;

                // An existing "modelName" from the navigation data is kept. The selected device's
                // name is stored only when none is present.
                if (!InitDataMap.ContainsKey("modelName"))
                {
                    InitDataMap["modelName"] = modelName;
                }
                return string.Join("-", brandId, category);
            }));
        }

        private void SetDefaultBrandCategory(string brandCategory)
        {
            Task.Factory.StartNew(() =>
            {
                // Waits in 50 ms steps until the category list load has finished. If that load
                // never completes, this worker waits forever.
                while (true)
                {
                    if (loadbrandcategoryfinished)
                    {
                        break;
                    }
                    Thread.Sleep(50);
                }
                HostProxy.CurrentDispatcher.Invoke(() =>
                {
                    if (!string.IsNullOrEmpty(brandCategory))
                    {
                        // The match is a case-insensitive substring test against ItemKey, and the
                        // first hit wins. For example, brandCategory "K-TABLET" selects the item
                        // keyed "3-k-tablet". If nothing matches, the selection becomes null.
                        SelectedItemCategoryCombo = FlashCategorys.FirstOrDefault((n) => n.ItemKey.ToString().ToLowerInvariant().Contains(brandCategory.ToLowerInvariant()));
                    }
                    else
                    {
                        SelectedItemCategoryCombo = FlashCategorys.FirstOrDefault();
                    }
                });
            });
        }

        public static void CloseLoadingWindow()
        {
            // Clearing the map and the static flag keeps a finished auto-match from influencing
            // the next selection.
            ManualSeted = false;
            InitDataMap?.Clear();
            if (loadingWindow != null)
            {
                HostProxy.CurrentDispatcher.Invoke(() =>
                {
                    loadingWindow.Close();
                    loadingWindow = null;
                });
            }
        }

        /// <summary>
        /// Shared across instances. It is set when an auto-match starts and cleared when the
        /// loading window closes.
        /// </summary>
        public static bool ManualSeted = false;

        private long m_running = 0;

        public override void LoadData(object data)
        {
            // A re-entrant call is dropped while the flag is set. The flag is cleared as soon as
            // Load returns, and Load only queues tasks, so it guards the synchronous setup and not
            // the background work.
            if (Interlocked.Read(ref this.m_running) != 0)
            {
                return;
            }
            try
            {
                Interlocked.Exchange(ref this.m_running, 1);

                Load(data);
            }
            finally
            {
                Interlocked.Exchange(ref this.m_running, 0);
            }
        }

        public ObservableCollection<OKCancelViewModel> RescueTips { get; set; }

        bool _RescueTipsVisibility;
        public bool RescueTipsVisibility
        {
            get { return _RescueTipsVisibility; }
            set
            {
                // Hiding the tips also empties the collection before the change is announced.
                if (value == false)
                {
                    ClearStepTips();
                }
                _RescueTipsVisibility = value;
                this.OnPropertyChanged("RescueTipsVisibility");
            }
        }

        public void ClearStepTips()
        {
            this.RescueTips.Clear();
        }


        string _TipsInfo;

        public string TipsInfo
        {
            get { return _TipsInfo; }
            set { _TipsInfo = value; this.OnPropertyChanged("TipsInfo"); }
        }

        private long _loaddatalocker = 0;

        /// <summary>
        /// Takes the lock before clearing the list, so a concurrent call returns without touching
        /// a list that is being filled.
        /// </summary>
        protected override void LoadDatasAsyncTaskProcesser(params object[] parameter)
        {
            var key = typeof(UpdateMainViewModel).Name;

            // CompareExchange lets one caller in at a time. Any other caller returns at once, and
            // the finally block releases the lock on every exit, including the early returns.
            if (Interlocked.CompareExchange(ref this._loaddatalocker, 1, 0) != 0)
            {
                return;
            }

            try
            {
                HostProxy.CurrentDispatcher?.Invoke(() =>
                {
                    FlashCategorys.Clear();
                });
                List<KeyValueItemViewModel> tmp = new List<KeyValueItemViewModel>();
                // The cache is keyed by this type's name. An empty result is never cached, so a
                // failed or empty fetch is retried on the next load.
                if (!Cache.ContainsKey(key))
                {
                    var json = ResourceManager.SingleInstance.GetCategoryBrands();
                    if (json == null)
                    {
                        // When the server returns nothing, the list stays empty, because it was
                        // cleared above.
                        return;
                    }
                    JArray jarray = JsonHelper.DeserializeJson2JArray(json.ToString());
                    if (jarray != null && jarray.HasValues)
                    {
                        string model = string.Empty;
                        string brandName = string.Empty;
                        string brandId = string.Empty;
                        string brandKey = string.Empty;

                        foreach (JObject jobject in jarray)
                        {
                            model = jobject.Value<string>("category");
                            brandName = jobject.Value<string>("brandName");
                            brandId = jobject.Value<string>("brandId");
                            brandKey = jobject.Value<string>("brandKey");
                            // For example, brandId "5", brandKey "x", category "phone" and
                            // brandName "Nova" give the key "5-x-phone" and the text "Nova phone".
                            // Items are then sorted by that text.
                            tmp.Add(new KeyValueItemViewModel
                            {
                                ItemKey = brandId + "-" + brandKey + "-" + model,
                                ItemValue = brandName + " " + model
                            });
                        }

                        tmp = tmp.OrderBy(n => n.ItemValue).ToList();
                    }
                    if (tmp != null && tmp.Count > 0)
                    {
                        Cache.Add(key, tmp);
                    }
                }
                else
                {
                    tmp = Cache[key] as List<KeyValueItemViewModel>;
                }
                // Without a dispatcher, the list is left empty, though the fetched items are
                // already cached.
                if (HostProxy.CurrentDispatcher == null) { return; }
                HostProxy.CurrentDispatcher.Invoke(() =>
                {
                    var translateService = RescueFlashContext.SingleInstance.LanguageService;
                    if (translateService.IsNeedTranslate())
                    {
                        // Copies are added instead of the cached objects, so the cache keeps
                        // untranslated text and the UI items are separate instances.
                        tmp.ForEach(n =>
                        {
                            FlashCategorys.Add(new KeyValueItemViewModel
                            {
                                ItemValue = translateService.Translate(n.ItemValue.ToString()),
                                ItemKey = n.ItemKey
                            });
                        });
                    }
                    else
                    {
                        tmp.ForEach(n =>
                        {
                            FlashCategorys.Add(new KeyValueItemViewModel
                            {
                                ItemValue = n.ItemValue,
                                ItemKey = n.ItemKey
                            });
                        });
                    }
                });
            }
            finally
            {
                Interlocked.Exchange(ref this._loaddatalocker, 0);
            }
        }

        private Visibility _stepProgressBarVisiblity = Visibility.Hidden;

        public ReplayCommand HelpButtonClickCommand { get; set; }

        public ReplayCommand MatchCommand { get; set; }

        public ResourceMatchingStepHostViewModel ResourceMatchingStepViewModel { get; set; }
        public DownloadStepViewModel DownloadStepViewModel { get; set; }
        public RescuingStepViewModel RescuingStepViewModel { get; set; }

        private bool m_IsEnabled = true;

        private void HelpButtonClickCommandHandler(object parameter)
        {
            FlashContext.SingleInstance.TutorialClickAction("manual");
        }

        private void MatchCommandHandler(object data)
        {
            IList<DeviceEx> devices = HostProxy.deviceManager.ConntectedDevices;
            DeviceEx master = HostProxy.deviceManager.MasterDevice;
            // The main screen callback is used when there are no devices, when the master is in
            // MTP mode, or when the master is not in fastboot mode.
            if (devices == null || devices.Count == 0 || master != null && master.ConnectType == ConnectType.MTP || master != null && master.SoftStatus != DeviceSoftStateEx.FastbootMode)
            {
                FlashContext.SingleInstance.PluginCallbackAction("MAIN", true);
                return;
            }
            if (master == null)
            {
                // A null master takes the first connected device. Its state was not checked above,
                // so the fastboot test below decides whether anything happens at all.
                master = devices.First();
            }
            if (master.SoftStatus == DeviceSoftStateEx.FastbootMode)
            {
                // A found resource is handed to the host as an auto-match. A result with null
                // parameters means the fastboot readout was incomplete. Anything else, including a
                // null result, shows the "condition unmatched" message.
                AutoMatchResource ar = business.Match(master);
                if (ar != null && ar.resource != null)
                {
                    FlashContext.SingleInstance.PluginCallbackAction("AUTO_MATCH", ar);
                }
                else if (ar != null && ar.aparams == null)
                {
                    OkWindowModel okWindowModel = new OkWindowModel();
                    string content = StaticResourceContent.SingleInstance.RESUCE_FASTBOOT_PARAMS_INCOMPLETE;
                    EvritraPopupWindow wnd = okWindowModel.CreateWindow(HostProxy.Host.HostMainWindowHandle, null, content, "OK", null, true);
                    HostProxy.HostMaskLayerWrapper.New(wnd, showMask: true, centerOwner: false, locationType: WindowStartupLocation.CenterOwner, closeMaskOperation: HostMaskLayerWrapper.CloseMaskOperation.None).ProcessWithMask(() =>
                    {   wnd.Show();  });

                }
                else
                {
                    // The message text depends on whether the device is connected through
                    // fastboot.
                    string s = master.ConnectType == ConnectType.FASTBOOT ? StaticResourceContent.SingleInstance.RESUCE_FASTBOOT_CONDITION_UNMATCHED_EX : StaticResourceContent.SingleInstance.RESUCE_REDADCURRENT_CONDITION_UNMATCHED_EX;
                    OkWindowModel okWindowModel = new OkWindowModel();
                    EvritraPopupWindow wnd = okWindowModel.CreateWindow(HostProxy.Host.HostMainWindowHandle, null, s, "OK", null, true);
                    HostProxy.HostMaskLayerWrapper.New(wnd, showMask: true, centerOwner: false, locationType: WindowStartupLocation.CenterOwner, closeMaskOperation: HostMaskLayerWrapper.CloseMaskOperation.None).ProcessWithMask(() =>
                    { wnd.Show(); });

                }
            }
        }

        public Visibility StepProgressBarVisiblity
        {
            get { return _stepProgressBarVisiblity; }
            set
            {
                this._stepProgressBarVisiblity = value;
                this.OnPropertyChanged("StepProgressBarVisiblity");
            }
        }

        KeyValueItemViewModel _SelectedItemCategoryCombo;

        bool _ManualSetting = false;

        public KeyValueItemViewModel SelectedItemCategoryCombo
        {
            get { return _SelectedItemCategoryCombo; }
            set
            {
                // Unless an auto-match just marked a manual setting, any new selection discards
                // the preset values. After one assignment the marker is cleared again.
                if (!_ManualSetting)
                {
                    InitDataMap.Clear();
                }
                if (value != null)
                {
                    // A null value skips the reload, so clearing the selection does not reach the
                    // matching step.
                    this.ResourceMatchingStepViewModel?.LoadDatasAsync(value.ItemKey, InitDataMap);
                }

                _SelectedItemCategoryCombo = value;
                _ManualSetting = false;
                this.OnPropertyChanged("SelectedItemCategoryCombo");
            }
        }

        public void SetCurrentDeviceEnabled(bool enabled)
        {
            HostProxy.CurrentDispatcher?.Invoke(() =>
            {
                this.IsEnabled = enabled;
            });
        }

        public ObservableCollection<KeyValueItemViewModel> FlashCategorys { get; set; }
        public void ResetToNoStart()
        {
            HostProxy.CurrentDispatcher.Invoke(() =>
            {
                // Setting null first clears the preset map without a reload. Selecting the first
                // category then reloads the matching step with an empty map before it is reset.
                SelectedItemCategoryCombo = null;
                InitDataMap?.Clear();
                if (FlashCategorys != null)
                {
                    SelectedItemCategoryCombo = FlashCategorys.FirstOrDefault();
                }
                this.ResourceMatchingStepViewModel.ResetAll();
            });
        }

        public bool IsEnabled
        {
            get
            {
                return m_IsEnabled;
            }
            set
            {
                this.m_IsEnabled = value;
                this.OnPropertyChanged("IsEnabled");
            }
        }
    }
}

/*
 * Runs the rescue (reflash) step of a device rescue wizard: it holds the step's button, progress
 * bar, elapsed-time display and warning text, and uses the button's Tag to pick the next action. A
 * click tagged "Rescue" checks that no device is connected, runs user and version checks, asks for
 * privacy consent and a backup confirmation, then builds a RecipeResources set from the matched
 * resources and starts a UseCaseRunner flash with ResultMonitor as its callback. ResultMonitor
 * routes each recipe message to the tips, the progress bar, a model-name check or FireFinish,
 * which records the result, uploads data and moves the step to SUCCESS or FAILE. SetRescueStatus
 * maps each RescueStatus to the visible state, and Initialize must run before it because
 * Initialize creates the button and stores the host step. While a run is active, the shared
 * MessageQueue's change event feeds OKCancel prompts into the main view model's tips.
 */
using evritra.mivenor.service.framework.download;
using evritra.mivenor.service.framework.lang;
using evritra.mivenor.service.evrirex.flash.common;
using evritra.mivenor.service.evrirex.rescue.Entity;
using evritra.themes.generic.Component;
using evritra.themes.generic.Controls;
using evritra.themes.generic.ViewModels;
using evritra.themes.generic;
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.framework.services.Device;
using evritra.mivenor.service.framework.smartdevice;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.ServiceProxy;
using evritra.mivenor.service.evrirex.rescue.service;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using System.IO;
using System.Text.RegularExpressions;
using static evritra.mivenor.service.common.webservices.Content.StaticResource;
using Command = evritra.themes.generic.Command;

namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    /// <summary>
    /// 救砖步骤：正在救砖
    /// </summary>
    public class RescuingStepViewModel : RescueStepViewModel
    {
        #region fields
        /// <summary>
        /// Main view model shared with the rest of the wizard; this step toggles its
        /// RescueTipsVisibility, IsEnabled, TipsInfo and RescueTips around a run.
        /// </summary>
        private UpdateMainViewModel m_mainViewModel;
        private ButtonViewModel _rescueButtonViewModel;
        /// <summary>
        /// Resources matched by the previous step, set in PrevStepMatchedHandler; the click handler
        /// reads its Rom, Tool, CountryCode and Recipe entries to build the flash request.
        /// </summary>
        private ResourceResponseModel _Resources = null;
        /// <summary>
        /// Code from the previous step's match event, passed to FlashBusiness.NewestCheck before a
        /// rescue starts.
        /// </summary>
        private string code = null;
        /// <summary>
        /// Device info from the previous step's match event, or null when that event carried
        /// another type; DataCollection fills in and sends this object.
        /// </summary>
        private RescueDeviceInfoModel extraData = null;
        private ResourceMatchingStepHostViewModel _hostStep;
        private Visibility _comboboxVisiblity = Visibility.Hidden;
        private Visibility _progressBarVibility = Visibility.Hidden;
        private string warnText;
        /// <summary>
        /// Created on demand by StartTimeCompute and dropped by StopTimeCompute, so each run gets a
        /// fresh one-second ticker.
        /// </summary>
        private Timer timer;
        protected string currentModelName;
        protected string currentImei = null;
        /// <summary>
        /// Backing field of the RescueStatus property only; calls to SetRescueStatus that do not go
        /// through that property leave it unchanged.
        /// </summary>
        private RescueStatus _rescueStatus;
        private double _progressBarValue;
        public TimeSpan _UsedTimespane;
        private bool _isEnabled;
        private bool _goUpdateButtonIsEnabled = true;
        private bool _RescueFinished = false; //rescue flash rom,after this step are extra work
        /// <summary>
        /// Set by FireStep when a second 100% progress message follows the first successful one;
        /// FireFinish then shows the country-code result messages instead of the plain success
        /// message.
        /// </summary>
        private bool _ExistsCountryCodeSetting = false;
        /// <summary>
        /// One identifier per process, shared by every instance and exposed through HandlerID.
        /// </summary>
        private static volatile string _GUID;
        #endregion

        /// <summary>
        /// Generates the identifier once, when the type is first used, in "N" format: 32 hex digits
        /// without hyphens.
        /// </summary>
        static RescuingStepViewModel()
        {
            var gUID = Guid.NewGuid();
            _GUID = gUID.ToString("N");
        }

        public RescuingStepViewModel(UpdateMainViewModel mainViewModel)
        {
            m_mainViewModel = mainViewModel;
            // Starts with the same idle warning text that ResetWarnText restores.
            warnText = (string)Application.Current.FindResource("rescue0024");
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="hostStep"></param>
        public void Initialize(ResourceMatchingStepHostViewModel hostStep)
        {
            // The host step supplies the product and device-model steps and the resource
            // parameters that later code reads, so it must be stored before any status change.
            _hostStep = hostStep;
            NextStepIconVisiblity = Visibility.Hidden;
            TipsTitle = string.Empty;
            IsLastStep = true;
            RootContainerVisiblity = Visibility.Collapsed;
            this.ProgressBarVibility = Visibility.Hidden;
            // The button starts disabled, with tag "Rescue"; RescueButtonClickCommandHandler reads
            // the Tag to decide which action a click performs.
            RescueButtonViewModel = new ButtonViewModel()
            {
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffff")),
                MouseOverBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D6D7D9")),
                DisabledBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B2B2B2")),
                MouseOverForeground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#43B5E2")),
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#43B5E2")),
                FontSize = Convert.ToDouble(new FontSizeConverter().ConvertFromString("9pt")),
                ClickCommand = new Command.ReplayCommand(RescueButtonClickCommandHandler),
                Tag = "Rescue",
                Content = Application.Current.Resources["rescue0022"],//Rescue
                IsEnabled=false
            };
        }

        /// <summary>
        /// 救砖按钮模型
        /// </summary>
        public ButtonViewModel RescueButtonViewModel
        {
            // This is a plain reference check, so changing a member of the same ButtonViewModel
            // does not raise a change for this property.
            get { return _rescueButtonViewModel; }
            set
            {
                if (_rescueButtonViewModel == value)
                    return;
                _rescueButtonViewModel = value;
                OnPropertyChanged("RescueButtonViewModel");
            }
        }

        public Visibility ComboboxVisiblity
        {
            get { return _comboboxVisiblity; }
            set
            {
                _comboboxVisiblity = value;
                OnPropertyChanged("ComboboxVisiblity");
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="parameter"></param>
        public void LoadDatas(object parameter)
        {
            // Needs Initialize first, because READY writes to the button and to the host step's
            // child view models.
            SetRescueStatus(RescueStatus.READY);
        }

        private void RescueResultClick(bool success)
        {
            // The guide key is brand plus category in lower case; for example brand "Abc" with
            // category "Phone" gives "abcphone".
            string category = ProductStepViewModel.CurrentCategory;
            FlashFailedGuide.Show((ProductStepViewModel.CurrentBrand + category).ToLowerInvariant(), success);
        }

        /// <summary>
        /// 按钮点击事件
        /// </summary>
        /// <param name="parameter"></param>
        private void RescueButtonClickCommandHandler(object parameter)
        {
            // Tags come from SetRescueStatus: "Rescue" in NO_Start and READY, "Rescuing..." while
            // loading, "Finish" on success and "Fail" on FAILE or SOFTBRIKE.
            string tag = RescueButtonViewModel.Tag.ToString();
            if (tag == "Rescue")
            {
                // When the device check fails, it has already shown its own warning, so the click
                // simply ends.
                if (!PreconditionCheck())
                {
                    return;
                }
            }
            // After a run, the button works as an acknowledgement: it releases the device and the
            // main view, shows the result guide and returns to READY.
            if (tag == "Finish" || tag == "Fail")
            {
                // Clears the flag that was set when the run started, and unlocks the current
                // device if one is still known.
                FlashContext.SingleInstance.IsExecuteRescueWork = false;
                if (FlashContext.SingleInstance.DeviceManager.CurrentDevice != null)
                    FlashContext.SingleInstance.DeviceManager.CurrentDevice.IsLockedForBusiness = false;
                m_mainViewModel.RescueTipsVisibility = false;
                m_mainViewModel.IsEnabled = true;
                // DANGEROUS is set by FAILE and SOFTBRIKE and NORMAL by SUCCESS, so the guide is
                // told whether the run failed or succeeded; DEFAULT shows no guide.
                if (RescueButtonViewModel.ButtonSatus == ButtonSatus.DANGEROUS)
                {
                    RescueResultClick(false);
                }
                else if (RescueButtonViewModel.ButtonSatus == ButtonSatus.NORMAL)
                {
                    RescueResultClick(true);
                }
          
                SetRescueStatus(RescueStatus.READY);
                m_mainViewModel.ResetToNoStart();
                // Unsubscribes the handler that was added when the run started, so the next run
                // does not add a second handler and duplicate tips.
                MessageQueue.Instance.OnQueueChanged -= _MessageQueue_OnQueueChanged;
                MessageQueue.Instance.StopMonitor();
            }
            else
            {
                // The user check and the version check for the matched code each stop the click
                // when they return false.
                if (!FlashBusiness.UserCheck())
                    return;              
                if (!FlashBusiness.NewestCheck(code))
                    return;
                // The tracking call is wrapped so that an error there is only logged and does not
                // block the rescue.
                try
                {
                    Plugin.Tracker.Send(GoogleAnalytics.HitBuilder.CreateCustomEvent(Plugin.Category, "rescueBtnClick", "begin to rescue button click", 0).Build());
                }
                catch (Exception ex)
                {
                    LogHelper.LogInstance.Error("rescue button click, tracker.send command occur an exception", ex);
                }
                
                // Consent is read from the dialog's OKCancel view model after the modal dialog
                // closes inside the host mask layer; anything other than OK leaves isOk false and
                // nothing happens.
                PrivacyPopWindowModel pModel = new PrivacyPopWindowModel();
                EvritraPopupWindow win = pModel.CreateWindow(RescueFlashContext.SingleInstance.HostMainWindowHandle, "Information Collection", "In order to keep valid after-sales service, your information will be collected this time. Are you sure to continue?", "Proceed");
                bool isOk = false;
                HostProxy.HostMaskLayerWrapper.New(win, true, false, WindowStartupLocation.CenterOwner, HostMaskLayerWrapper.CloseMaskOperation.CloseAttachedWindow).ProcessWithMask(() =>
                {
                    win.ShowDialog(); 
                    isOk = win.WindowModel.GetViewModel<OKCancelViewModel>().IsOKResult;
                });
                if (isOk)
                {
                   
                    m_mainViewModel.ClearStepTips();
                    // The extra notice is shown only when the matched resources include a
                    // country-code resource.
                    if (_Resources.CountryCode != null)
                    {
                        Messagebox.Instance.MessageBox(string.Empty, StaticResourceContent.SingleInstance.RESCUE_LESS_SIZE, ButtonStyle.Style_1, new string[] { "OK" }, string.Empty, false);
                    }
                    ImageSource backup = RescueComponentResources.SingleInstance.GetResource("backupDrawingImage") as ImageSource;
                    int messageType = Messagebox.Instance.MessageBox(StaticResourceContent.SingleInstance.RESCUE_BACKUP_FILE_TITLE, StaticResourceContent.SingleInstance.RESCUE_BACKUP_FILE_CONTENT, ButtonStyle.Style_2, new string[] { "Proceed", "Cancel" }, backup);
                    // A result of 0 from the backup prompt is taken as a choice not to go on, and
                    // returns before any state has changed.
                    if (messageType == 0)
                    {
                        return;
                    }
                    // From here the main view is locked and the step shows the loading state,
                    // which also starts the elapsed-time timer.
                    m_mainViewModel.RescueTipsVisibility = true;
                    m_mainViewModel.IsEnabled = false;
                    SetRescueStatus(RescueStatus.LODING);
                    UseCaseRunner runner = new UseCaseRunner();
                    MessageBoxHelper.Instance.Message = Messagebox.Instance;
                    RecipeResources resources = new RecipeResources();
                    // Each resource is added only when the match supplied it, so the recipe
                    // receives only the URIs that exist.
                    if (_Resources.RomResource != null)
                    {
                        resources.AddResource(RecipeResources.Rom, _Resources.RomResource.URI);
                    }
                    if (_Resources.ToolResource != null)
                    {
                        resources.AddResource(RecipeResources.TooL, _Resources.ToolResource.URI);
                    }
                    if (_Resources.CountryCode != null)
                    {
                        resources.AddResource(RecipeResources.CountryCode, _Resources.CountryCode.URI);
                    }
                    // Besides the resource URIs, the recipe gets the current category and a fixed
                    // connection type.
                    resources.Add("category", ProductStepViewModel.CurrentCategory);
                    resources.Add("connectType", "mual");
                    // The model name and IMEI are remembered for result reporting; the IMEI is
                    // cleared here and filled in later by ModelNameCheck.
                    currentModelName = _hostStep.ResourceParams.GetParameter("modelName");
                    currentImei = null;
                    FlashContext.SingleInstance.IsExecuteRescueWork = true;
                    // Both progress flags are reset so that FireStep counts 100% messages from
                    // zero for this run.
                    _RescueFinished = false;
                    _ExistsCountryCodeSetting = false;
                    // The queue is cleared before the handler subscribes, so older items do not
                    // appear as tips for this run.
                    MessageQueue.Instance.Clear();
                    MessageQueue.Instance.OnQueueChanged += _MessageQueue_OnQueueChanged;
                    // Device registration is requested before the flash starts.
                    _hostStep.ProductStepViewModel.RegisterDeviceAsync();
                    // Recipe messages reach ResultMonitor; a false result from Run means the flash
                    // did not start, and the next block reverses every change made above.
                    bool success = runner.Run(UseCase.FLASH, FlashContext.SingleInstance.DeviceManager.CurrentDevice, _Resources.RecipeResource, resources, ResultMonitor);
                    if (!success)
                    {
                        // Undoes the timer, the view locks, the status, the work flag and the
                        // queue subscription, leaving the step as it was before the click.
                        StopTimeCompute();
                        m_mainViewModel.RescueTipsVisibility = false;
                        m_mainViewModel.IsEnabled = true;
                        SetRescueStatus(RescueStatus.READY);
                        FlashContext.SingleInstance.IsExecuteRescueWork = false;
                        MessageQueue.Instance.OnQueueChanged -= _MessageQueue_OnQueueChanged;
                        MessageQueue.Instance.StopMonitor();
                    }
                }
               
            }
        }

        /// <summary>
        /// 结果监听
        /// </summary>
        /// <param name="obj"></param>
        private bool ResultMonitor(RecipeMessageType messageType, object content)
        {
            // Every message is logged with its content serialized to JSON before it is handled.
            LogHelper.LogInstance.Debug(string.Format("manual resuce messagetype: {0}, data: {1}", messageType, evritra.mivenor.service.common.utilities.JsonHelper.SerializeObject2Json(content)));
            RecipeMessage message = new RecipeMessage();
            // All message types except IMEI_AND_MODEL_NAME carry a RecipeMessage; that one carries
            // a string dictionary, so the cast is skipped for it.
            if (RecipeMessageType.IMEI_AND_MODEL_NAME != messageType)
            {
                message = (RecipeMessage)content;
            }
            switch (messageType)
            {
                case RecipeMessageType.Information:
                    // UI-bound properties are written through the host dispatcher, because these
                    // messages can arrive from another thread.
                    HostProxy.CurrentDispatcher?.Invoke<string>(() => { return m_mainViewModel.TipsInfo = message.Message?.ToString(); });
                    break;
                case RecipeMessageType.Progress:
                    // Progress messages also update the finish flags in FireStep; download
                    // messages only move the bar.
                    HostProxy.CurrentDispatcher?.Invoke<double>(() => { return ProgressBarValue = message.Progress; });
                    FireStep(message);
                    break;
                case RecipeMessageType.Download:
                    HostProxy.CurrentDispatcher?.Invoke<double>(() => { return ProgressBarValue = message.Progress; });
                    break;
                case RecipeMessageType.IMEI_AND_MODEL_NAME:
                    // Only this branch can return false to the runner, through ModelNameCheck.
                    return ModelNameCheck(content as Dictionary<string, string>);
                case RecipeMessageType.Finish:
                    FireFinish(message);
                    break;

            }
            // Any other message type, including types not listed above, is accepted with true.
            return true;
        }

        private void FireStep(RecipeMessage message)
        {
            // For example, a first successful 100% message sets _RescueFinished, and a later 100%
            // message of any result sets _ExistsCountryCodeSetting; a first 100% that is not
            // successful sets neither.
            if (message.Progress == 100 && !_RescueFinished&&message.OverallResult==Result.SUCCESS)
                _RescueFinished = true;
            else if (message.Progress == 100 && _RescueFinished)
                _ExistsCountryCodeSetting = true;
        }
        private  bool  ModelNameCheck(Dictionary<string, string> dic)
        { 
            // Expects the keys "modelname" and "imei"; the detected IMEI is kept for
            // DataCollection whatever the outcome.
            string newmodelName = dic["modelname"];
            currentImei = dic["imei"];
            var itemViewModel = _hostStep.DeviceModelStepViewModel.Content as ListBoxItemViewModel;
            // An empty detected name, or one equal to the model chosen in the device-model step,
            // lets the run go on without asking.
            if (string.IsNullOrEmpty(newmodelName) ||
                newmodelName == itemViewModel.ItemText)
            {
                return true;
            }
            var result = Messagebox.Instance.MessageBoxOneButton(string.Empty, string.Format(LangTranslation.Translate(StaticResourceContent.SingleInstance.RESUCE_FASTBOOT_DEVICE_CONFIRM), newmodelName), "Apply detected info.", null);
            
            // Whatever the user answers, the queue is emptied, its handler removed, monitoring and
            // the timer stop and the step returns to NO_Start, so this run is treated as ended.
            StopTimeCompute();
            MessageQueue.Instance.Clear();
            MessageQueue.Instance.OnQueueChanged -= _MessageQueue_OnQueueChanged;
            MessageQueue.Instance.StopMonitor();
            HostProxy.CurrentDispatcher?.Invoke(()=> 
            { 
             m_mainViewModel.RescueTipsVisibility = false;
             SetRescueStatus(RescueStatus.NO_Start); 
            });
            // When the user applies the detected name, the product and model combo boxes are reset
            // to it and false goes back to the runner.
            if (result == MessageBoxResult.OK)
            {
                _hostStep.ProductStepViewModel.ResetMarketNameComboBoxValue(newmodelName);
                _hostStep.DeviceModelStepViewModel.ResetModelNameComboBoxValue(_hostStep.ProductStepViewModel.GetModelNameSet(newmodelName), newmodelName);
                return false;

            }
            // Otherwise the model selection is cleared on the dispatcher and true is returned.
            HostProxy.CurrentDispatcher?.Invoke(new System.Func<object>(() => { return _hostStep.DeviceModelStepViewModel.ComboBoxSelectedValue=null; }));
            return true;
        }

        private void FireFinish(RecipeMessage message)
        {
            // The timer stops for every finish result, including a cancellation.
            StopTimeCompute();
            // A cancelled run returns to READY without collecting results or showing messages.
            if (message.OverallResult == Result.CANCELLATION)
            {
                HostProxy.CurrentDispatcher.Invoke(() => { SetRescueStatus(RescueStatus.READY); });
                return;
            }
            // Only Result.SUCCESS counts as success; any other non-cancelled result is reported as
            // a failure.
            bool success = message.OverallResult == Result.SUCCESS;
            FlashFailedGuide.CollectFalshResult(HostProxy.User.user.UserId, currentModelName, success);
            DataCollection(success);
            // When a country-code stage ran, its success or failure message replaces the general
            // messages; otherwise only a success gets a message here.
            if (_ExistsCountryCodeSetting)
            {
                if (success)
                {
                    Messagebox.Instance.MessageBox("", StaticResourceContent.SingleInstance.COUNTRYCODE_SETTING_SUCCESS_TITLE, ButtonStyle.Style_1, new string[] { "OK" }, string.Empty, false);
                }
                else
                {
                    Messagebox.Instance.MessageBox("", StaticResourceContent.SingleInstance.COUNTRYCODE_SETTING_FAILED_TITLE, ButtonStyle.Style_1, new string[] { "OK" }, string.Empty, false);
                }
            }
            else if (success)
            {
                Messagebox.Instance.MessageBox(StaticResourceContent.SingleInstance.RESCUE_SUCCESS_TITLE, message.Message?.ToString(), ButtonStyle.Style_1, new string[] { "OK" }, string.Empty, false);
            }
            // The final status goes through the dispatcher; FAILE or SUCCESS then sets the button
            // tag that the next click acts on.
            HostProxy.CurrentDispatcher?.Invoke(() => { SetRescueStatus(success ? RescueStatus.SUCCESS : RescueStatus.FAILE); });
        }

        #region Log Collection

        /// <summary>
        /// Builds the rescue record from the run and sends it; on failure it also uploads the
        /// failure log file with the returned record id.
        /// </summary>
        private void DataCollection(bool success)
        {
             
            // Reads extraData and the ROM resource without a null check, so both must have come
            // from the previous step's match.
            extraData.Version = _Resources.RomResource.Name;
            extraData.RescueResult = success;
            extraData.RescueTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            extraData.category = m_mainViewModel.ResourceMatchingStepViewModel.BaseResourceParams.GetParameter("category");
            extraData.automatched = UpdateMainViewModel.ManualSeted;
            if (!success)
            {
                // On failure the business log text becomes the error message; the log is cleared
                // in every case so the next run starts empty.
                extraData.errorMsg = BusinessLog.Instance.ToString();
            }
            BusinessLog.Instance.Clear();
            if (HostProxy.User.user != null)
            {
                extraData.userName = HostProxy.User.user.UserName;
            }
            extraData.clientUuid = GlobalFun.GetClientUUID();
            extraData.romMatchType = 1;
            // An IMEI already set from the previous step is kept; otherwise the one captured by
            // ModelNameCheck is used.
            if (string.IsNullOrEmpty(extraData.IMEI))
            {
                extraData.IMEI = currentImei;
            }
            // The id returned here links the uploaded failure log to this record.
            var Id = WebServiceProxy.SingleInstance.SyncRescueFlashInfo(extraData);
            if (!success)
            {
                // The upload is attempted only when the failure log file exists.
                if (System.IO.File.Exists(Configurations.RescueFailedLogPath))
                {
                    var formFields = new Dictionary<string, string>();
                    formFields["token"] = evritra.mivenor.service.common.webservices.Content.StaticResource.Content.TOKEN;
                    formFields["guid"] = evritra.mivenor.service.common.webservices.Content.StaticResource.Content.GUID;
                    formFields["rescueId"] = Id.ToString();
                    formFields["flag"] = "rescue";
                    // The continuation runs however the upload task ends, so the local log file is
                    // deleted after every attempt.
                    GlobalFun.Upload(WebAPI.RESUCE_FAILED_UPLOAD, Configurations.RescueFailedLogPath, formFields).ContinueWith(r =>
                     {
                         System.IO.File.Delete(Configurations.RescueFailedLogPath);
                     });
                }
            }
        }

        #endregion

        #region 抛出异常
        /// <summary>
        /// 监听消息队列的消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _MessageQueue_OnQueueChanged(object sender, object e)
        {
            // Items are added to the RescueTips collection on the dispatcher.
            HostProxy.CurrentDispatcher?.Invoke(() =>
            {
                // Only OKCancelViewModel items become tips; null and other types are ignored.
                if (e != null && e is OKCancelViewModel)
                {
                    m_mainViewModel.RescueTips.Add(e as OKCancelViewModel);
                }
            });
        }

        /// <summary>
        /// 显示失败警告窗口
        /// </summary>
        private void ShowFailWarningWin()
        {
            // Shows a modal warning inside the host mask layer and returns once it is closed.
            OkWindowModel winModel = new OkWindowModel();
            EvritraPopupWindow win = winModel.CreateWindow(RescueFlashContext.SingleInstance.HostMainWindowHandle, "Warning", "Failed to complete rescuing!", "OK");
            HostProxy.HostMaskLayerWrapper.New(win, true, false, WindowStartupLocation.CenterOwner, HostMaskLayerWrapper.CloseMaskOperation.CloseAttachedWindow).ProcessWithMask(() => { win.ShowDialog(); });
        }

        #endregion

        /// <summary>
        /// rescue status enum 
        /// </summary>
        public RescueStatus RescueStatus
        {
            get { return _rescueStatus; }
            set
            {
                // Only a change of value applies the new state, so setting the current status
                // again does nothing.
                if (_rescueStatus == value)
                    return;
                _rescueStatus = value;
                SetRescueStatus(_rescueStatus);
            }
        }

        private void StartTimeCompute()
        {
            WarnText = (string)Application.Current.FindResource("rescue0040");
            // The elapsed count lives in the closure of the timer created here; because
            // StopTimeCompute drops the timer, each new run counts from zero.
            TimeSpan usedTime = new TimeSpan();
            if (timer == null)
            {
                // System.Timers.Timer fires on a thread-pool thread, which is why the display
                // value is set through the dispatcher.
                timer = new Timer(1000);
                timer.Elapsed += (s, e) =>
                {
                    usedTime = usedTime.Add(new TimeSpan(0, 0, 1));
                    HostProxy.CurrentDispatcher?.Invoke(() => { return UsedTimespane = usedTime; });
                };
            }
            // Enabling the timer starts the one-second ticks; the first update shows 00:00:01.
            timer.Enabled = true;
        }

        private void StopTimeCompute()
        {
            if (timer != null)
            {
                // The timer is disabled and then dropped so the next StartTimeCompute creates a
                // new one; the last UsedTimespane value stays on display.
                timer.Enabled = false;
                timer = null;
            }
        }

        private void ResetWarnText()
        {
            WarnText = (string)Application.Current.FindResource("rescue0024");
        }

        /// <summary>
        /// Writes the button, progress bar, combo box, warning text and tips state for each status;
        /// a status with no case here changes nothing.
        /// </summary>
        private void SetRescueStatus(RescueStatus status)
        {
            switch (status)
            {
                // NO_Start matches READY except that the button stays disabled and its colours are
                // left as they were.
                case RescueStatus.NO_Start:
                    ResetWarnText();
                    RescueButtonViewModel.IsEnabled = false;
                    RescueButtonViewModel.Content = Application.Current.Resources["rescue0022"];
                    RescueButtonViewModel.ButtonSatus = ButtonSatus.DEFAULT;
                    RescueButtonViewModel.Tag = "Rescue";
                    ProgressBarVibility = Visibility.Hidden;
                    ProgressBarValue = 0;
                    GoUpdateButtonIsEnabled = true;
                    m_mainViewModel.TipsInfo = string.Empty;
                    ComboboxVisiblity = Visibility.Collapsed;
                    break;
                // READY also restores the default button colours, which undoes the red background
                // and white text set by FAILE.
                case RescueStatus.READY:
                    ResetWarnText();
                    RescueButtonViewModel.IsEnabled = true;
                    RescueButtonViewModel.Content = Application.Current.Resources["rescue0022"];
                    RescueButtonViewModel.ButtonSatus = ButtonSatus.DEFAULT;
                    RescueButtonViewModel.Tag = "Rescue";
                    ProgressBarVibility = Visibility.Hidden;
                    ProgressBarValue = 0;
                    GoUpdateButtonIsEnabled = true;
                    ComboboxVisiblity = Visibility.Collapsed;
                    m_mainViewModel.TipsInfo = string.Empty;
                    this.RescueButtonViewModel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#43B5E2")); ;
                    this.RescueButtonViewModel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffff"));
                    break;
                // LODING starts the timer and disables the button, so no click arrives during a
                // run; the tag "Rescuing..." is never matched while the button is disabled.
                case RescueStatus.LODING:
                    StartTimeCompute();
                    RescueButtonViewModel.IsEnabled = false;
                    RescueButtonViewModel.Content = Application.Current.Resources["rescue0033"];
                    RescueButtonViewModel.Tag = "Rescuing...";
                    RescueButtonViewModel.ButtonSatus = ButtonSatus.DEFAULT;
                    ProgressBarVibility = Visibility.Visible;
                    // Setting GoUpdateButtonIsEnabled to false also disables the product and
                    // device-model steps until the run ends.
                    IsEnabled = true;
                    GoUpdateButtonIsEnabled = false;
                    ComboboxVisiblity = Visibility.Visible;
                    break;
                // SUCCESS enables the button with tag "Finish" and status NORMAL, so the next
                // click leads to the success guide and a reset.
                case RescueStatus.SUCCESS:
                    RescueButtonViewModel.IsEnabled = true;
                    RescueButtonViewModel.Content = Application.Current.Resources["rescue0034"];
                    RescueButtonViewModel.Tag = "Finish";
                    this.RescueButtonViewModel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffff"));
                    RescueButtonViewModel.ButtonSatus = ButtonSatus.NORMAL;
                    ProgressBarVibility = Visibility.Visible;
                    IsEnabled = true;
                    GoUpdateButtonIsEnabled = false;
                    m_mainViewModel.TipsInfo = string.Empty;
                    ComboboxVisiblity = Visibility.Visible;
                    break;
                // FAILE and SOFTBRIKE both give the tag "Fail" and status DANGEROUS; only FAILE
                // uses a red background and white text.
                case RescueStatus.FAILE:
                    RescueButtonViewModel.IsEnabled = true;
                    RescueButtonViewModel.Content = Application.Current.Resources["rescue0035"];
                    RescueButtonViewModel.Tag = "Fail";
                    RescueButtonViewModel.ButtonSatus = ButtonSatus.DANGEROUS;
                    ProgressBarVibility = Visibility.Visible;
                    IsEnabled = false;
                    GoUpdateButtonIsEnabled = false;
                    ComboboxVisiblity = Visibility.Visible;
                    m_mainViewModel.TipsInfo = string.Empty;
                    RescueButtonViewModel.Background = new SolidColorBrush(Colors.Red);
                    RescueButtonViewModel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffff"));
                    break;
                case RescueStatus.SOFTBRIKE:
                    RescueButtonViewModel.IsEnabled = true;
                    RescueButtonViewModel.Content = Application.Current.Resources["rescue0035"];
                    RescueButtonViewModel.Tag = "Fail";
                    RescueButtonViewModel.ButtonSatus = ButtonSatus.DANGEROUS;
                    ProgressBarVibility = Visibility.Visible;
                    IsEnabled = false;
                    GoUpdateButtonIsEnabled = false;
                    ComboboxVisiblity = Visibility.Visible;
                    m_mainViewModel.TipsInfo = string.Empty;
                    RescueButtonViewModel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffff"));
                    break;
            }
        }

        /// <summary>
        /// 显示消除或者隐藏进度
        /// </summary>
        public Visibility ProgressBarVibility
        {
            get { return _progressBarVibility; }
            set
            {
                if (_progressBarVibility == value)
                    return;
                _progressBarVibility = value;
                OnPropertyChanged("ProgressBarVibility");
            }
        }

        /// <summary>
        /// 进度值
        /// </summary>
        public double ProgressBarValue
        {
            get { return _progressBarValue; }
            set
            {
                // The incoming value is a percentage and is stored as a fraction capped at 1: 45
                // becomes 0.45 and 130 becomes 1.
                double percentage = value / 100;
                if (percentage >= 1)
                    percentage = 1;

                _progressBarValue = percentage;
                OnPropertyChanged("ProgressBarValue");
            }
        }

        /// <summary>
        /// 已用时间
        /// </summary>
        public TimeSpan UsedTimespane
        {
            get { return _UsedTimespane; }
            set
            {
                // The value is compared before storing, so the change notification is raised only
                // when the value changes.
                if (_UsedTimespane == value)
                    return;
                _UsedTimespane = value;
                OnPropertyChanged("UsedTimespane");
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value)
                    return;
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// waring text
        /// </summary>
        public string WarnText
        {
            get { return warnText; }
            set
            {
                if (warnText == value)
                    return;
                warnText = value;
                OnPropertyChanged("WarnText");
            }
        }

        /// <summary>
        /// go update button enable
        /// </summary>
        public bool GoUpdateButtonIsEnabled
        {
            get { return _goUpdateButtonIsEnabled; }
            set
            {
                if (_goUpdateButtonIsEnabled == value)
                    return;
                _goUpdateButtonIsEnabled = value;
                // The same flag enables or disables both the product and the device-model steps,
                // which requires that _hostStep is already set.
                _hostStep.ProductStepViewModel.IsEnabled = value;
                _hostStep.DeviceModelStepViewModel.IsEnabled = value;
                OnPropertyChanged("GoUpdateButtonIsEnabled");
            }
        }
        public string HandlerID
        {
            // Returns the value generated in the static constructor, which is the same for every
            // instance.
            get { return _GUID; }
        }
        /// <summary>
        /// about business pre check
        /// </summary>
        /// <returns></returns>
        private bool PreconditionCheck()
        {

            // The connected-device check is the only precondition run here.
            if (!DeviceConnectCountCheck())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 验证是否存在可刷机设备
        /// </summary>
        /// <returns></returns>
        private bool DeviceConnectCountCheck()
        {
            // When no device manager or device list is present, nothing can be counted, and the
            // check passes.
            if (HostProxy.deviceManager == null || HostProxy.deviceManager.ConntectedDevices == null)
            {
                return true;
            }
            IList<DeviceEx> devices = HostProxy.deviceManager.ConntectedDevices;
            if (devices.Count > 0)
            {
                string output = "Please disconnect all Android devices and make sure that no device is connected, then retry Rescue. Rescue will guide you how to connect device.";
                // When any device identifier contains "emulator-", case ignored, the message asks
                // for the virtual device to be removed instead.
                if (devices.Count(n => Regex.IsMatch(n.Identifer, "emulator-", RegexOptions.IgnoreCase)) > 0)
                {
                    output = "Android Virtual Device is detected, please remove it, and make sure that no device is connected, then retry Rescue. Rescue will guide you how to connect device.";
                }
                EvritraPopupWindow Win = new OkWindowModel().CreateWindow(RescueFlashContext.SingleInstance.HostMainWindowHandle, "Warning", output, "OK");
                HostProxy.HostMaskLayerWrapper.New(Win, true, false, WindowStartupLocation.CenterOwner, HostMaskLayerWrapper.CloseMaskOperation.CloseAttachedWindow).ProcessWithMask(() => { Win.ShowDialog(); });
                return false;
            }
            return true;
        }

        protected override void PrevStepMatchedHandler(object sender, ConditionMatchedEventArgs e)
        {
            // After the base handling, the step returns to READY and keeps the matched resources,
            // code and device info for the next click.
            base.PrevStepMatchedHandler(sender, e);
            SetRescueStatus(RescueStatus.READY);
            _Resources = e.Content as ResourceResponseModel;
            code = e.code;
            // Device info of any other type is dropped rather than kept from an earlier match.
            if (e.extraData != null && e.extraData is RescueDeviceInfoModel)
            {
                extraData = e.extraData as RescueDeviceInfoModel;
            }
            else
            {
                extraData = null;
            }
        }

        protected override void OnConditionMatched(object sender, ConditionMatchedEventArgs e)
        {
            base.OnConditionMatched(sender, e);
            // A new match makes the rescue button clickable again.
            SetRescueStatus(RescueStatus.READY);
        }

        protected override void OnConditionUnMatched(object sender, EventArgs e)
        {
            base.OnConditionUnMatched(sender, e);
            // When the conditions no longer match, the step returns to NO_Start and its button is
            // disabled.
            SetRescueStatus(RescueStatus.NO_Start);
        }
    }
}

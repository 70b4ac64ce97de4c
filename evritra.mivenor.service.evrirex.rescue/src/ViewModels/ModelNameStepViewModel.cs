/*
 * Drives the model-name step: it fills an editable, searchable combo box from a list of device
 * models, fetches and shows a XAML tips panel, and records the chosen model name in the shared
 * request model held in Tag. The owning UpdateMainViewModel is kept to report an unsupported
 * model, and its static InitDataMap can force a preselected model. Typing switches the combo
 * filter to SearchFilter, and closing the drop-down restores InitializeFilter. Initialize must run
 * before any selection, because the match and unmatch handlers cast Tag to ResourceRequestModel.
 */
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.evrirex.flash.common;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using evritra.mivenor.service.evrirex.rescue.manager;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Resources;
namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class ModelNameStepViewModel : RescueStepViewModel
    {
        /// <summary>
        /// Watermark text; Initialize replaces it with its translation when translation is on.
        /// </summary>
        string _MODELNAME = "Model Name";
        private UpdateMainViewModel m_mainViewModel;
        public ModelNameStepViewModel(UpdateMainViewModel mainViewModel)
        {
            this.ComboBoxFilter = this.InitializeFilter;
            m_mainViewModel = mainViewModel;
        }

        /// <summary>
        /// Returns 0 for an item whose text contains the keywords, ignoring case, e.g. "Moto G"
        /// with "g". Otherwise it returns 1 only when no item in StepComboBoxItemSource has the
        /// same text, and 0 when one does.
        /// </summary>
        private int InitializeFilter(object source, string keywords)
        {
            var s = source as ListBoxItemViewModel;
            if (!string.IsNullOrEmpty(keywords) && s.ItemText.ToLowerInvariant().Contains(keywords.ToLowerInvariant()))
            {
                return 0;
            }
            if (!this.StepComboBoxItemSource.ToList().Exists(m => m.ItemText == s.ItemText))
            {
                return 1;
            }
            return 0;
        }
        protected override void OnComboBoxDropDownOpenOrClose(bool isOpened)
        {
            base.OnComboBoxDropDownOpenOrClose(isOpened);
            if (!isOpened)
            {
                //Back to initial comboBox searching filter.
                ComboBoxFilter = InitializeFilter;
            }
        }

        protected override void ComboBoxTextChangedCommandHandler(object args)
        {
            base.ComboBoxTextChangedCommandHandler(args);

            // Every text change swaps in SearchFilter; the drop-down close handler puts
            // InitializeFilter back.
            this.ComboBoxFilter = SearchFilter;
        }

        /// <summary>
        /// Returns 1 for an item whose text lacks the keywords, ignoring case, and 0 for a match,
        /// the same values InitializeFilter uses.
        /// </summary>
        private int SearchFilter(object source, string keywords)
        {
            if (!(source as ListBoxItemViewModel).ItemText.ToLowerInvariant().Contains(keywords.ToLowerInvariant()))
            {
                return 1;
            }
            return 0;
        }

        public override void SelectionChangedCommandHandler(object data)
        {
            
            // Collapsed on every call, including the one the flag check below swallows.
            ComboBoxMoreButtonVisibility = Visibility.Collapsed;
            // While the flag is false, one call is ignored and the flag is set back to true; the
            // loader clears it before Reset and after a failed preset match.
            if (!this.IsFireComboBoxSelectionChanged)
            {
                this.IsFireComboBoxSelectionChanged = true;
                return;
            }

            this.OnConditionUnMatched(this, new EventArgs());
            if (data == null)
            {
                return;
            }

            base.SelectionChangedCommandHandler(data);
            this.Content = data;

            if (data is ListBoxItemViewModel temp && !string.IsNullOrEmpty(temp.ItemText))
            {
                this.OnConditionMatched(this, new ConditionMatchedEventArgs(temp));
            }
        }

        public override void TipsLinkClickCommandHandler(object data)
        {
            base.TipsLinkClickCommandHandler(data);

            GlobalFun.OpenUrlByBrowser(string.Empty);
        }

        public void Initialize(object parameters)
        {
            Tag = parameters;
            if (RescueFlashContext.SingleInstance.LanguageService.IsNeedTranslate())
            {
                _MODELNAME = RescueFlashContext.SingleInstance.LanguageService.Translate(_MODELNAME);
            }
            TipsTitle = string.Empty;
            NextStepIconVisiblity = System.Windows.Visibility.Hidden;
            ComboBoxWatermark = _MODELNAME;
            IsLastStep = false;
            this.RootContainerVisiblity = System.Windows.Visibility.Visible;
            IsEditable = true;
        }

        protected override void OnConditionMatched(object sender, ConditionMatchedEventArgs e)
        {
            // The displayed ItemText, not the item's Tag, goes into the request as modelName.
            ListBoxItemViewModel selectedvalue = e.Content as ListBoxItemViewModel;
            (Tag as ResourceRequestModel).AddParameter("modelName", selectedvalue.ItemText);

            base.OnConditionMatched(sender, e);
        }

        private static object lockLoadData = new object();
        private ConcurrentDictionary<string, DeviceModelInfoListModel> _CacheModelDictionary = new ConcurrentDictionary<string, DeviceModelInfoListModel>();
        /// <summary>
        /// Holds the first tips entry found, so later loads skip the GetStepTips call; while none
        /// is found it stays null, and each load asks again.
        /// </summary>
        private StepTipsResponseModel _CacheModelTips = null;
        protected override void LoadDatasAsyncTaskProcesser(params object[] parameter)
        {
            lock (lockLoadData)
            {
                // Only the start of this task happens under the lock; its body runs on a pool
                // thread and may finish after the lock is released and the model list is filled.
                Task.Factory.StartNew(() =>
                {
                    var targetTips = _CacheModelTips;
                    if (targetTips == null)
                    {
                        var tips = ResourceManager.SingleInstance.GetStepTips("modelName");
                        if (tips != null && tips.Count > 0)
                        {
                            targetTips = tips.Where(m => "modelName".Equals(m.TipsKey))
    .FirstOrDefault();
                            _CacheModelTips = targetTips;
                        }
                    }
                    if (targetTips != null)
                    {
                        RescueFlashContext.SingleInstance.CurrentDispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                if (!string.IsNullOrEmpty(targetTips.TipsContent))
                                {
                                    try
                                    {
                                        // TipsContent holds base64-encoded XAML, which is decoded
                                        // and parsed into a FrameworkElement.
                                        var content = (FrameworkElement)System.Windows.Markup.XamlReader.Parse(
     GlobalFun.DecodeBase64(targetTips.TipsContent)
    ) as FrameworkElement;
                                        if (RescueFlashContext.SingleInstance.LanguageService.IsNeedTranslate())
                                        {
                                            var rd = content.Resources;

                                            // The keys are copied to a list first because the loop
                                            // writes back into the same ResourceDictionary; only
                                            // string keys starting with "_k" get translated
                                            // values.
                                            foreach (var item in rd.Keys.Cast<object>().ToList())
                                            {
                                                if (item.GetType().Equals(typeof(string)) && item.ToString().StartsWith("_k"))
                                                {
                                                    rd[item] = RescueFlashContext.SingleInstance.LanguageService.Translate(rd[item].ToString());
                                                }
                                            }
                                        }
                                        TipsContent = content;

                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed decode or parse is logged and leaves
                                        // TipsContent as it was.
                                        LogHelper.LogInstance.Error("Pase xmal throw excpetion:" + ex.ToString());
                                    }
                                }
                                // The title follows whatever TipsContent holds, which may be an
                                // earlier panel when this parse failed.
                                if (TipsContent != null)
                                {
                                    TipsTitle = RescueFlashContext.SingleInstance.LanguageService.Translate(targetTips.TipsTitle);
                                }

                            }));
                    }
                    else
                    {
                        // Runs on the task's thread, not through the dispatcher.
                        TipsTitle = null;
                    }

                });
                // If the first argument is not a model list, the load ends here, after the tips
                // task has already started.
                if (!(parameter[0] is List<DeviceModelInfoModel> models))
                {
                    return;
                }

                HostProxy.CurrentDispatcher?.Invoke(() =>
                {

                    if (this.ComboBoxSelectedValue != null)
                    {
                        this.IsFireComboBoxSelectionChanged = false;
                    }
                    // Reset makes its own dispatcher Invoke; when called from the UI thread, that
                    // call runs at once.
                    this.Reset();
                    models.ForEach(n => this.StepComboBoxItemSource.Add(new ListBoxItemViewModel() { ItemText = n.ModelName, Tag = n }));
                    //处理model逻辑
                    if (UpdateMainViewModel.InitDataMap.ContainsKey("modelName"))
                    {
                        // A preset model from InitDataMap is matched by exact text and editing is
                        // locked, e.g. a preset of "X1" with items X1 and X2 selects X1.
                        var s = this.StepComboBoxItemSource.FirstOrDefault(n => n.ItemText == UpdateMainViewModel.InitDataMap["modelName"]);
                        this.IsEditable = false;
                        this.ComboBoxSelectedValue = s;
                        // When nothing matches, the main view shows the unsupported notice, the
                        // next selection event is suppressed, and the loading window is closed.
                        if (s == null)
                        {
                            UpdateMainViewModel.ManualSeted = false;
                            m_mainViewModel?.ShowNotSupport();
                            this.IsFireComboBoxSelectionChanged = false;
                            UpdateMainViewModel.CloseLoadingWindow();
                        }
                    }
                });
            }
        }
        protected override void OnConditionUnMatched(object sender, EventArgs e)
        {
            base.OnConditionUnMatched(sender, e);
            (Tag as ResourceRequestModel).RemoveParameter("modelName");
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public void ResetModelNameComboBoxValue(List<DeviceModelInfoModel> modelNameSet, string targetModel)
        {
            // Runs the load on the caller's thread, so the list is filled before the lookup below.
            this.LoadDatasAsyncTaskProcesser(new object[] { modelNameSet });
            try
            {
                HostProxy.CurrentDispatcher?.Invoke(() =>
                {
                    // First throws when no item has the target text; Invoke rethrows that
                    // exception here, so the catch clears the selection and shows the unmatched
                    // message.
                    var current = this.StepComboBoxItemSource.First(n => n.ItemText == targetModel);
                    this.ComboBoxSelectedValue = current;
                });
            }
            catch (Exception)
            {
                //不兼容
                this.ComboBoxSelectedValue = null;
                Messagebox.Instance.MessageBox(string.Empty,
                    StaticResourceContent.SingleInstance.RESUCE_FASTBOOT_CONDITION_UNMATCHED,
                    framework.smartdevice.ButtonStyle.MessageBoxOnly, new string[] { "OK" }, string.Empty, false);
            }
        }

        /// <summary>
        /// The work is wrapped in a dispatcher Invoke, so a caller on a worker thread can still
        /// clear the bound collection.
        /// </summary>
        public override void Reset()
        {
            HostProxy.CurrentDispatcher.Invoke(() =>
            {
                this.RootContainerVisiblity = Visibility.Collapsed;
                this.ComboBoxSelectedValue = null;
                this.StepComboBoxItemSource.Clear();
            });
        }
        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    this.OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }
    }
}

/*
 * Fills a product (market name) combo box for one category and brand by merging a locally saved
 * recently-used list with products fetched from ResourceManager, and keeps the chosen market name
 * in the request parameters under "marketName". LoadDatasAsync must run first, because it sets
 * currentkey and currentSelected, which the filters, command handlers and RegisterDeviceAsync all
 * read. Fetched products are grouped into base.Cache, which holds every market name, and
 * TwoLevelCache, which splits them into a country branch and an other-market branch. Combo entries
 * wrap the cached items, so an entry's Tag is a cached item whose own Tag is a
 * List<DeviceModelInfoModel>.
 */
#region using

using evritra.mivenor.service.common.log;
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.framework.services;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using evritra.mivenor.service.evrirex.rescue.manager;
using evritra.mivenor.service.evrirex.rescue.service;
using evritra.themes.generic.Command;
using evritra.themes.generic.DataAccess;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

#endregion using

namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    /// <summary>
    /// Represents a view model that binds the product selection step
    /// </summary>
    public class ProductStepViewModel : RescueStepViewModel
    {
        /// <summary>
        /// Used to show the not-supported notice; LoadDatasAsync guards it with ?. but
        /// ManualSetting and ResetMarketNameComboBoxValue call it directly.
        /// </summary>
        private UpdateMainViewModel m_mainViewModel = null;
        /// <summary>
        /// Lowercased brand followed by category; it keys localDevice and is both the JSON path
        /// read and the key written back to the local file.
        /// </summary>
        protected string currentSelected;

        /// <summary>
        /// Hash string of lowercased category followed by brand, e.g. "Phone"+"X" gives
        /// "phonex".GetHashCode().ToString(); it keys base.Cache and TwoLevelCache, which are
        /// in-memory only here.
        /// </summary>
        protected string currentkey = null;

        /// <summary>
        /// Static, so every instance shares the last category and brand passed to LoadDatasAsync.
        /// </summary>
        public static string CurrentCategory;
        public static string CurrentBrand;
        /// <summary>
        /// While true, SelectionChangedCommandHandler returns at once, so selections made in code
        /// raise no matched or unmatched events.
        /// </summary>
        private volatile bool m_isResetMarketName = false;
        /// <summary>
        /// Untranslated watermark; Initialize translates it when the language service asks for it.
        /// </summary>
        private string comboBoxWatermark = "Product name";

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ProductStepViewModel class
        /// </summary>
        public ProductStepViewModel(UpdateMainViewModel mainViewModel)
        {
            // InitializeFilter reads TwoLevelCache[currentkey], which is only filled by
            // LoadDatasAsync.
            ComboBoxFilter = InitializeFilter;

            m_mainViewModel = mainViewModel;
            SetTopClickCommand = new ReplayCommand(SetTopClickCommandHandler);
            ShowMoreClickCommand = new ReplayCommand(ShowMoreClickCommandHandler);
            // Each entry holds two lists: index 0 is the country branch shown by default, index 1
            // the other-market branch shown by the more command.
            TwoLevelCache = new TimedCache();
        }

        #endregion Constructor

        /// <summary>
        /// Recently used items per currentSelected, most recent first, since RegisterDeviceAsync
        /// inserts at index 0.
        /// </summary>
        protected Dictionary<string, List<ListBoxItemViewModel>> localDevice = new Dictionary<string, List<ListBoxItemViewModel>>();

        //先从缓存里面找 找不到去调用好的
        public ReplayCommand SetTopClickCommand { get; }
        public ReplayCommand ShowMoreClickCommand { get; }
        public virtual TimedCache TwoLevelCache { get; set; }

        /// <summary>
        /// The IsFireComboBoxSelectionChanged flag swallows exactly one change and re-arms itself;
        /// after that, every change first clears the marketName parameter.
        /// </summary>
        public override void SelectionChangedCommandHandler(object data)
        {
            if (m_isResetMarketName)
            {
                return;
            }
            if (!IsFireComboBoxSelectionChanged)
            {
                IsFireComboBoxSelectionChanged = true;
                return;
            }
            // Unmatching runs before the null check, so clearing the selection still removes the
            // parameter.
            OnConditionUnMatched(this, new EventArgs());
            if (data == null)
            {
                return;
            }
            base.SelectionChangedCommandHandler(data);
            Content = data;
            // Items with empty text leave the step unmatched.
            var d = data as ListBoxItemViewModel;
            if (d != null && !string.IsNullOrEmpty(d.ItemText))
                OnConditionMatched(this, new ConditionMatchedEventArgs(d));
        }

        /// <summary>
        /// Tag must be a ResourceRequestModel, because OnConditionMatched and OnConditionUnMatched
        /// cast it to add and remove marketName.
        /// </summary>
        public void Initialize(object parameter)
        {
            Tag = parameter;
            TipsTitle = string.Empty;
            NextStepIconVisiblity = Visibility.Hidden;

            if (RescueFlashContext.SingleInstance.LanguageService.IsNeedTranslate())
            {
                ComboBoxWatermark = RescueFlashContext.SingleInstance.LanguageService.Translate(comboBoxWatermark);
            }
            else
            {
                ComboBoxWatermark = comboBoxWatermark;
            }
            IsLastStep = false;
            RootContainerVisiblity = Visibility.Visible;
            IsEditable = true;
        }

        /// <summary>
        /// Runs synchronously under lock(this) and marshals only the UI updates onto
        /// HostProxy.CurrentDispatcher.
        /// </summary>
        public void LoadDatasAsync(string category, string brand, string modelname)
        {
            lock (this)
            {


                OnBeginDataLoading();
                HostProxy.CurrentDispatcher.Invoke(() => ComboBoxMoreButtonVisibility = Visibility.Collapsed);

                List<ListBoxItemViewModel> list = new List<ListBoxItemViewModel>();
                // 获取品牌机型信息

                currentkey = (category + brand).ToLowerInvariant().GetHashCode().ToString();
                ProductStepViewModel.CurrentCategory = category;
                ProductStepViewModel.CurrentBrand = brand;



                currentSelected = (brand + category).ToLowerInvariant();

                // The local file is read once per currentSelected; later loads reuse and update
                // the in-memory list.
                if (!localDevice.ContainsKey(currentSelected))
                {
                    // The path "$." + currentSelected selects the array stored under that key; a
                    // missing or empty array leaves temp empty.
                    var data = FileHelper.ReadJtokenWithAesDecrypt<Newtonsoft.Json.Linq.JArray>("rescueddevice.json.ase", "$." + currentSelected);
                    List<ListBoxItemViewModel> temp = new List<ListBoxItemViewModel>();
                    if (data != null && data.HasValues)
                    {
                        temp = JsonHelper.DeserializeJson2List<ListBoxItemViewModel>(data.ToString());
                    }
                    // Stored Tags are turned into List<DeviceModelInfoModel>, giving local items
                    // the same shape as fetched ones.
                    temp.ForEach(n => n.Tag = JsonHelper.DeserializeJson2List<DeviceModelInfoModel>((n.Tag).ToString()));
                    localDevice.Add(currentSelected, temp);
                }
                // Products are fetched once per currentkey; nothing in this class removes the
                // entry afterwards.
                if (!base.Cache.ContainsKey(currentkey))
                {
                    var deviceModelInfo = ResourceManager.SingleInstance.GetProducts(category, brand, GlobalFun.GetRegionInfo().EnglishName);
                    List<ListBoxItemViewModel> servlist = new List<ListBoxItemViewModel>();

                    List<DeviceModelInfoModel> modelList = new List<DeviceModelInfoModel>();
                    if (deviceModelInfo != null)
                    {
                        if (deviceModelInfo.ModelList != null && deviceModelInfo.ModelList.Count > 0)
                        {
                            modelList.AddRange(deviceModelInfo.ModelList);
                        }
                        if (deviceModelInfo.MoreModelList != null && deviceModelInfo.MoreModelList.Count > 0)
                        {
                            modelList.AddRange(deviceModelInfo.MoreModelList);
                        }
                    }

                    List<ListBoxItemViewModel> countryModels = new List<ListBoxItemViewModel>();
                    List<ListBoxItemViewModel> restMarketModels = new List<ListBoxItemViewModel>();

                    // Grouping by MarketName merges models, e.g. ModelList {A:"M1", B:"M1"} and
                    // MoreModelList {C:"M2"} give servlist ["M1" (A, B), "M2" (C)], sorted by
                    // name.
                    if (modelList.Count > 0)
                    {
                        // 获取全球型号
                        servlist = modelList.GroupBy(n => n.MarketName).Select(n => new ListBoxItemViewModel() { ItemText = n.Key, Tag = n.ToList() }).OrderBy(n => n.ItemText).ToList();

                        if (deviceModelInfo.ModelList != null && deviceModelInfo.ModelList.Count > 0)
                        {
                            deviceModelInfo.ModelList.ForEach(n =>
                            {
                                // First always finds a match because every ModelList entry was
                                // grouped into servlist; a name is added once per model, so it can
                                // repeat.
                                countryModels.Add(servlist.First(m => m.ItemText.Equals(n.MarketName)));
                            });
                        }
                        //获取其它市场型号
                        restMarketModels = servlist.Except(countryModels, EqualityComparerHelper<ListBoxItemViewModel>.CreateComparer(n => n.ItemText)).ToList();
                    }
                    TwoLevelCache.Add(currentkey, new List<List<ListBoxItemViewModel>> { countryModels, restMarketModels });
                    base.Cache.Add(currentkey, servlist);
                }
                //将一级缓存里面缓存的型号数据以型号名称过滤，以此确认一级缓存里面的设备已被移除，同时更新原始数据，
                //再将二级取出 将二级第一分支的数据 并且二级的第一分支里面的数据不在一级缓存里面的  取出后再与一级缓存合并
                localDevice[currentSelected] = localDevice[currentSelected].Intersect(base.Cache[currentkey] as List<ListBoxItemViewModel>, EqualityComparerHelper<ListBoxItemViewModel>.CreateComparer(n => n.ItemText)).ToList();
                // Union keeps the first sequence's order and objects, so local [M2] with server
                // [M1, M2, M3] gives [M2 (local), M1, M3], recently used names first.
                list = localDevice[currentSelected].Union(base.Cache[currentkey] as List<ListBoxItemViewModel>, EqualityComparerHelper<ListBoxItemViewModel>.CreateComparer(n => n.ItemText)).ToList();

                // mg is the list object stored in the cache, so replacing mg[0] updates the cache
                // and puts recent names into the default branch.
                var mg = TwoLevelCache[currentkey] as List<List<ListBoxItemViewModel>>;
                var cur = localDevice[currentSelected].Union(mg[0], EqualityComparerHelper<ListBoxItemViewModel>.CreateComparer(n => n.ItemText)).ToList();
                mg[0] = cur;
                //找出当前manual选中的item值
                if (!string.IsNullOrEmpty(modelname))
                {
                    List<ListBoxItemViewModel> source = base.Cache[currentkey] as List<ListBoxItemViewModel>;
                    // Only fetched items are searched here, and their Tags are model lists grouped
                    // under a market name.
                    ListBoxItemViewModel tmpfound = source.FirstOrDefault(n => ((n.Tag) as List<DeviceModelInfoModel>).Exists(m => m.ModelName == modelname));
                    if (tmpfound == null)
                    {
                        // When the model is unknown, the notice runs on the UI thread but loading
                        // continues and the list is still shown.
                        HostProxy.CurrentDispatcher.Invoke(() =>
                        {
                            UpdateMainViewModel.ManualSeted = false;//非常patch 当次安装取消后 会找不到值 这里把标志位修改掉
                            UpdateMainViewModel.CloseLoadingWindow();
                            m_mainViewModel?.ShowNotSupport();
                        });
                    }
                    else//将该值填充到一级缓存
                    {
                        //已被featured的数据 填充到2级缓存的第一分支
                        var cmp = (TwoLevelCache[currentkey] as List<List<ListBoxItemViewModel>>)[0];
                        if (!cmp.Exists(n => n.ItemText == tmpfound.ItemText))
                        {
                            cmp.Add(tmpfound);
                        }
                    }
                }
                
                // The combo source is rebuilt on the dispatcher after all cache work is done.
                HostProxy.CurrentDispatcher?.Invoke(() =>
                {
                    //加载操作
                    Reset();
                    List<ListBoxItemViewModel> sources = new List<ListBoxItemViewModel>();
                    list.ForEach(n =>
                    {
                        // Wrapping each cached item as the Tag is what the double Tag unwrap in
                        // ResetMarketNameComboBoxValue and GetModelNameSet relies on.
                        sources.Add(new ListBoxItemViewModel() { ItemText = n.ItemText, Tag = n, IsUsed = n.IsUsed });
                    });
                    // Resetting to InitializeFilter hides names outside branch 0 until the more
                    // command or a search.
                    ComboBoxFilter = InitializeFilter;
                    StepComboBoxItemSource = new ObservableCollection<ListBoxItemViewModel>(sources);
                    ComboBoxMoreButtonVisibility = Visibility.Visible;
                    //全匹配当前manual select
                    if (!string.IsNullOrEmpty(modelname))
                    {

                        var tmpfound = list.FirstOrDefault(n => (n.Tag as List<DeviceModelInfoModel>).Exists(m => m.ModelName == modelname));
                        if (tmpfound != null)
                        {
                            // A model matched from a manual choice locks the drop-down; the
                            // assignment then runs through SelectionChangedCommandHandler.
                            IsDropDownEnabled = false;
                            ComboBoxSelectedValue = StepComboBoxItemSource.First(n => n.ItemText == tmpfound.ItemText);
                        }
                    }
                });

                OnEndDataLoading();
            }
        }

        /// <summary>
        /// Needs a current selection; it marks the underlying cached item used, moves it to the
        /// front and saves, e.g. [M1, M2] with M2 selected becomes [M2, M1].
        /// </summary>
        public void RegisterDeviceAsync()
        {
            List<ListBoxItemViewModel> temp = localDevice[currentSelected];

            var cur = ComboBoxSelectedValue as ListBoxItemViewModel;
            var data = cur.Tag as ListBoxItemViewModel;
            data.IsUsed = true;
            int vk = temp.FindIndex(n => n.ItemText == data.ItemText);
            if (vk != -1)
            {
                temp.RemoveAt(vk);
            }
            temp.Insert(0, data);
            //保存到本地配置文件
            FileHelper.WriteJsonWithAesEncrypt("rescueddevice.json.ase", currentSelected, temp, true);
        }

        /// <summary>
        /// Unpins an entry: both the wrapper and the cached item lose IsUsed, and the file is
        /// rewritten only when the name was in the recent list.
        /// </summary>
        private void SetTopClickCommandHandler(object data)
        {
            List<ListBoxItemViewModel> temp = localDevice[currentSelected];
            var cur = data as ListBoxItemViewModel;
            cur.IsUsed = false;
            //移除原来的位置
            (cur.Tag as ListBoxItemViewModel).IsUsed = false;
            int tk = temp.FindIndex(n => n.ItemText == cur.ItemText);
            if (tk != -1)
            {
                temp.RemoveAt(tk);
                //保存到本地配置文件
                FileHelper.WriteJsonWithAesEncrypt("rescueddevice.json.ase", currentSelected, temp, true);
            }
            // The entry moves to index temp.Count, just after the remaining recent names, e.g.
            // [M2, M1, M3] unpinning M1 leaves [M2, M3] and puts M1 at index 2; with no recent
            // names left the order stays.
            if (temp.Count > 0)
            {
                StepComboBoxItemSource.RemoveAt(StepComboBoxItemSource.ToList().FindIndex(n => n.ItemText == cur.ItemText));
                StepComboBoxItemSource.Insert(temp.Count, cur);
            }
        }

        private void ShowMoreClickCommandHandler(object data)
        {
            lock(this)
            {
                // Branch 1 is read from TwoLevelCache[currentkey], so a load must have run first.
                ComboBoxMoreButtonVisibility = Visibility.Collapsed;
                // Reveal the other-market branch by appending the names the list does not hold yet.
                // The button is hidden first, so the list is not appended twice.
                var list = (TwoLevelCache[currentkey] as List<List<ListBoxItemViewModel>>)[1];
                if (list != null && list.Count > 0)
                {
                    list.ForEach(n =>
                    {
                        if (!StepComboBoxItemSource.Any(m => m.ItemText == n.ItemText))
                            StepComboBoxItemSource.Add(new ListBoxItemViewModel() { ItemText = n.ItemText, Tag = n, IsUsed = n.IsUsed });
                    });
                }
            }
           
        }

        /// <summary>
        /// parameter[0] holds cached items, not wrappers; they are wrapped again so entries keep
        /// the same two-level Tag shape.
        /// </summary>
        protected override void LoadDatasAsyncTaskProcesser(params object[] parameter)
        {
            lock (this)
            {
                List<ListBoxItemViewModel> list = parameter[0] as List<ListBoxItemViewModel>;
                HostProxy.CurrentDispatcher?.Invoke(() =>
                {
                    // Reset also clears the selection and hides the root container.
                    Reset();
                });

                HostProxy.CurrentDispatcher?.Invoke(() =>
                {
                    // Names stay as cached, as on the first load, so the filters and the
                    // recently-used list find them.
                    list.ForEach(n =>
                    {
                        StepComboBoxItemSource.Add(new ListBoxItemViewModel() { ItemText = n.ItemText, Tag = n, IsUsed = n.IsUsed });
                    });
                });
            }
        }

        /// <summary>
        /// First throws when no entry has that name, and that is turned into the not-supported
        /// notice; the flag stops the selection from raising condition events.
        /// </summary>
        public void ManualSetting(string productName)
        {
            try
            {
                m_isResetMarketName = true;
                ComboBoxSelectedValue = StepComboBoxItemSource.First(n => n.ItemText == productName);
            }
            catch (Exception)
            {
                m_mainViewModel.ShowNotSupport();
            }
            finally
            {
                m_isResetMarketName = false;
            }
        }

        /// <summary>
        /// Unwraps the current entries to their cached items, rebuilds the list through
        /// LoadDatasAsyncTaskProcesser, then selects the entry whose models include the given
        /// model, showing the notice when none does.
        /// </summary>
        public void ResetMarketNameComboBoxValue(string model)
        {
            try
            {
                m_isResetMarketName = true;
                // Only entries currently in the combo source are kept, so other-market names not
                // yet revealed stay out.
                var models = StepComboBoxItemSource.Select(m => m.Tag).Cast<ListBoxItemViewModel>().ToList();

                HostProxy.CurrentDispatcher?.Invoke(() =>
                {
                    StepComboBoxItemSource.Clear();
                });
                LoadDatasAsyncTaskProcesser(models);

               

                HostProxy.CurrentDispatcher?.Invoke(() =>
                {
                    ListBoxItemViewModel modelItem = StepComboBoxItemSource.FirstOrDefault(n => ((n.Tag as ListBoxItemViewModel).Tag as List<DeviceModelInfoModel>).Exists(m => m.ModelName == model));
                    ComboBoxSelectedValue = modelItem;
                    if (modelItem == null)
                    {
                        m_mainViewModel.ShowNotSupport();
                    }
                });
            }
            catch
            {
                m_mainViewModel.ShowNotSupport();
            }
            finally
            {
                m_isResetMarketName = false;
            }
        }

        /// <summary>
        /// Returns the model list of the first entry whose models include modelName, or null when
        /// none does.
        /// </summary>
        public List<DeviceModelInfoModel> GetModelNameSet(string modelName)
        {
            ListBoxItemViewModel cft = StepComboBoxItemSource.FirstOrDefault(n => ((n.Tag as ListBoxItemViewModel).Tag as List<DeviceModelInfoModel>).Exists(m => m.ModelName == modelName));
            if (cft != null)
            {
                return ((cft.Tag as ListBoxItemViewModel).Tag as List<DeviceModelInfoModel>);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds the selected market name before the base class is told the step matched.
        /// </summary>
        protected override void OnConditionMatched(object sender, ConditionMatchedEventArgs e)
        {
            ListBoxItemViewModel mkt = e.Content as ListBoxItemViewModel;
            (this.Tag as ResourceRequestModel).AddParameter("marketName", mkt.ItemText);
            base.OnConditionMatched(sender, e);
        }

        /// <summary>
        /// The base class is notified first, then marketName is removed.
        /// </summary>
        protected override void OnConditionUnMatched(object sender, EventArgs e)
        {
            base.OnConditionUnMatched(sender, e);
            (this.Tag as ResourceRequestModel).RemoveParameter("marketName");
        }

        /// <summary>
        /// Clears the selection before the items, so the combo box never holds a selection missing
        /// from its source.
        /// </summary>
        public override void Reset()
        {
            RootContainerVisiblity = Visibility.Collapsed;
            ComboBoxSelectedValue = null;
            StepComboBoxItemSource.Clear();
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

                // PropertyChanged is raised only when the value actually changes.
                if (_isEnabled == value)
                {
                    return;
                }
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// FullFilter returns 0 for every item, so the whole list shows until the drop-down closes.
        /// </summary>
        protected override void ComboBoxMoreButtonCommandHandler(object args)
        {
            base.ComboBoxMoreButtonCommandHandler(args);

            ComboBoxMoreButtonVisibility = Visibility.Collapsed;
            ComboBoxFilter = FullFilter;
        }

        #region Filter

        /// <summary>
        /// Returns 0 when the name contains the keywords case-insensitively or lies in branch 0,
        /// else 1; with branch 0 [M1] and no keywords, M1 gives 0 and M3 gives 1, while keywords
        /// "m3" give M3 a 0.
        /// </summary>
        private int InitializeFilter(object source, string keywords)
        {
            // Every call shows the more button again.
            ComboBoxMoreButtonVisibility = Visibility.Visible;
            ListBoxItemViewModel val = source as ListBoxItemViewModel;

            if (!string.IsNullOrEmpty(keywords) && val.ItemText.ToLowerInvariant().Contains(keywords.ToLowerInvariant()))
            {
                return 0;
            }
            if (!(TwoLevelCache[currentkey] as List<List<ListBoxItemViewModel>>)[0].Exists(m => m.ItemText == val.ItemText))
            {
                return 1;
            }
            return 0;
        }

        private int FullFilter(object source, string keywords)
        {
            return 0;
        }

        private int SearchFilter(object source, string keywords)
        {
            // Any name without the keywords, compared in lowercase, gets 1; empty keywords match
            // every name.
            if (!(source as ListBoxItemViewModel).ItemText.ToLowerInvariant().Contains(keywords.ToLowerInvariant()))
            {
                return 1;
            }
            return 0;
        }

        protected override void OnComboBoxDropDownOpenOrClose(bool isOpened)
        {
            base.OnComboBoxDropDownOpenOrClose(isOpened);
            // Closing the drop-down restores InitializeFilter, undoing FullFilter or SearchFilter.
            if (!isOpened)
            {
                ComboBoxFilter = InitializeFilter;
            }
        }

        protected override void ComboBoxTextChangedCommandHandler(object args)
        {
            base.ComboBoxTextChangedCommandHandler(args);
            // Typing switches to SearchFilter, so the more button's FullFilter is replaced while
            // text changes.
            ComboBoxFilter = SearchFilter;
        }

        #endregion Filter
    }
}

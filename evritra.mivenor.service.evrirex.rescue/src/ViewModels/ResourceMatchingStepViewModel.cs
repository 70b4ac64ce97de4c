/*
 * A dynamic matching step that shows a sorted list of string values, with optional XAML tips. When
 * an item is selected, the step writes the value into the ResourceRequestModel held in Tag under
 * ParameterKey, then raises ConditionMatched. Undoing a selection raises ConditionUnmatched and
 * removes that key. The factory builds a step from a property key and a watermark text, and the
 * host owns the event wiring and the Tag.
 */
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json.Linq;
using evritra.mivenor.service.evrirex.rescue.Business;

namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class ResourceMatchingStepViewModel : RescueStepViewModel
    {
        public ResourceMatchingStepHostViewModel StepHost { get; protected set; }

        public string ParameterKey { get; set; }
        /// <summary>
        /// Uses the watermark text, translated when the language service asks for it, and the
        /// parameter key. Each new step starts as the last step, with its next-step icon hidden.
        /// </summary>
        public void Initialize(string txtTips, object popTips, string stepName, string textBoxemptyTips, string parameterKey)
        {
            this.NextStepIconVisiblity = Visibility.Hidden;
            this.TipsTitle = string.Empty;
            if (RescueFlashContext.SingleInstance.LanguageService.IsNeedTranslate())
            {
                this.ComboBoxWatermark = RescueFlashContext.SingleInstance.LanguageService.Translate(textBoxemptyTips);
            }
            else
            {
                this.ComboBoxWatermark = textBoxemptyTips;
            }
            this.TipsContent = null;
            this.IsLastStep = true;
            this.RootContainerVisiblity = Visibility.Visible;
            this.ParameterKey = parameterKey;
        }

        /// <summary>
        /// Runs on a background task, and null data is ignored. SelectedValue is set before the
        /// matched event because the override writes SelectedValue into the request. Only items
        /// with non-empty text count as a match.
        /// </summary>
        public override void SelectionChangedCommandHandler(object data)
        {
            Task.Factory.StartNew(() =>
            {
                if (data == null) return;
                base.SelectionChangedCommandHandler(data);
                this.Content = data;
                ListBoxItemViewModel vm = data as ListBoxItemViewModel;

                //为避免重新选择不同型号，二阶段相关条件未改变造成坏的数据重用，先重设再设置
                this.OnConditionUnMatched(this, new EventArgs());
                if (vm != null && string.IsNullOrEmpty(vm.ItemText) == false)
                {
                    this.SelectedValue = vm.ItemText;
                    this.IsDataLoading = true;
                    this.OnConditionMatched(this, new ConditionMatchedEventArgs(vm));
                }
            }
            );
        }

        /// <summary>
        /// parameter[0] is a list of strings, each used as both text and Tag. parameter[1] is the
        /// tips key, and parameter[2] is an optional initial value.
        /// </summary>
        protected override void LoadDatasAsyncTaskProcesser(params object[] parameter)
        {
            List<string> items = parameter[0] as List<string>;
            string tipsKey = Convert.ToString(parameter[1]);
            string initData = null;
            if (parameter[2] != null)
            {
                initData = Convert.ToString(parameter[2]);
            }

            var items_сonversion = new List<ListBoxItemViewModel>();

            foreach (var cur_item in items)
            {
                items_сonversion.Add(new ListBoxItemViewModel { ItemText = cur_item, Tag = cur_item });
            }

            HostProxy.CurrentDispatcher?.Invoke(new Action(() =>
            {

                // Items are appended in ItemText order. If one equals the initial value it becomes
                // the selected value; otherwise the loading window is closed.
                items_сonversion.OrderBy(n => n.ItemText).ToList().ForEach(n => StepComboBoxItemSource.Add(n));

                ListBoxItemViewModel vm = StepComboBoxItemSource.FirstOrDefault(n => n.ItemText == initData);
                if (vm != null)
                {
                    this.ComboBoxSelectedValue = vm;
                }
                else
                {
                    UpdateMainViewModel.CloseLoadingWindow();
                }
            }));

            // SetTips is passed as a callback for a later load, and tips returned at once are
            // applied here as well.
            StepTipsResponseModel tips = StepTipsResource.SingleInstance.BeginLoad(tipsKey, this.SetTips
                );
            if (tips != null)
            {
                SetTips(tipsKey, tips);
            }
        }

        /// <summary>
        /// Empty tips are ignored. The XAML is parsed asynchronously on the UI dispatcher, and a
        /// parse failure is logged without replacing the current tips.
        /// </summary>
        private void SetTips(string key, StepTipsResponseModel tips)
        {
            if (tips == null || string.IsNullOrEmpty(tips.TipsContent)) return;
            RescueFlashContext.SingleInstance.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    FrameworkElement element = (FrameworkElement)System.Windows.Markup.XamlReader.Parse(tips.TipsContent);
                    if (RescueFlashContext.SingleInstance.LanguageService.IsNeedTranslate())
                    {
                        ResourceDictionary tipsResourceDictionary = element.Resources;
                        // The keys are copied with ToList first, because assigning into a
                        // ResourceDictionary while enumerating its keys would throw. Only string
                        // keys starting with "_k" are translated.
                        foreach (var sKey in tipsResourceDictionary.Keys.Cast<object>().ToList())
                        {
                            if (sKey.GetType().Equals(typeof(string)) && sKey.ToString().StartsWith("_k"))
                            {
                                tipsResourceDictionary[sKey] = RescueFlashContext.SingleInstance.LanguageService.Translate(tipsResourceDictionary[sKey].ToString());
                            }
                        }
                    }
                    this.TipsContent = element;
                }
                catch (Exception ex)
                {
                    LogHelper.LogInstance.Error(string.Format("Convert tip content to xaml instance throw excpetion:{0}{1}{2}", tips.TipsContent, Environment.NewLine, ex.ToString()));
                }

                // The title is set whenever TipsContent is non-null, even when that content was
                // set by an earlier call.
                if (this.TipsContent != null)
                {
                    this.TipsTitle = RescueFlashContext.SingleInstance.LanguageService.Translate(tips.TipsTitle);
                }
            }));
        }

        public string SelectedValue
        {
            get;
            set;
        }

        /// <summary>
        /// The parameter is removed after base handlers have run. Steps without a ParameterKey
        /// leave the request unchanged.
        /// </summary>
        protected override void OnConditionUnMatched(object sender, EventArgs e)
        {
            base.OnConditionUnMatched(sender, e);
            ResourceRequestModel reqModel = this.Tag as ResourceRequestModel;
            if (!string.IsNullOrEmpty(this.ParameterKey))
            {
                reqModel.RemoveParameter(this.ParameterKey);
            }
        }

        /// <summary>
        /// The parameter is added before the event is raised, so the host's handler queries again
        /// with the new value already in the request.
        /// </summary>
        protected override void OnConditionMatched(object sender, ConditionMatchedEventArgs e)
        {
            ResourceRequestModel reqModel = this.Tag as ResourceRequestModel;
            if (!string.IsNullOrEmpty(this.ParameterKey))
            {
                reqModel.AddParameter(this.ParameterKey, this.SelectedValue);
            }
            base.OnConditionMatched(sender, e);
        }
            
    }

    public class ResourceMatchingStepViewModelFactory
    {
        /// <summary>
        /// propertyName becomes the step's ParameterKey, and txtEmptyTips becomes its watermark.
        /// </summary>
        public static ResourceMatchingStepViewModel Create(string propertyName, string txtEmptyTips)
        {
            ResourceMatchingStepViewModel model = new ResourceMatchingStepViewModel();
            model.Initialize(string.Empty, null, string.Empty,txtEmptyTips,propertyName);
            return model;
        }
    }
}

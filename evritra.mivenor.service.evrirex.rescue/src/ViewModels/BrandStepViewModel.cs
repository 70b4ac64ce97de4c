/*
 * Drives the brand step of the rescue flow: it loads brands for a given key, shows them in the
 * step's combo box, and writes the chosen brand into the shared request model. Initialize must run
 * first, because it stores the ResourceRequestModel in Tag, which the match and unmatch handlers
 * cast and update. Loading runs off the UI thread and hands Reset and list filling to the
 * dispatcher. Sorted brand lists are cached per key, so a repeated key skips the resource call.
 */
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using evritra.mivenor.service.evrirex.rescue.manager;
using evritra.mivenor.service.evrirex.rescue.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class BrandStepViewModel : RescueStepViewModel
    {
        public override void SelectionChangedCommandHandler(object data)
        {
            // While the flag is false, one call is swallowed and the flag is set back to true; the
            // loader clears the flag before Reset whenever a value was selected.
            if (!this.IsFireComboBoxSelectionChanged)
            {
                this.IsFireComboBoxSelectionChanged = true;
                return;
            }

            // The old brand parameters are removed first, so a new selection or a null one never
            // leaves the previous brand in the request.
            this.OnConditionUnMatched(this, new EventArgs());
            if (data == null)
            {
                return;
            }
            base.SelectionChangedCommandHandler(data);
            this.Content = data;

            // Only an item with non-empty text counts as a match; any other object still becomes
            // Content but adds no parameters.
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

        public void Initialize(object parameter)
        {
            this.Tag = parameter;
            this.TipsTitle = string.Empty;
            this.NextStepIconVisiblity = System.Windows.Visibility.Hidden;
            if (RescueFlashContext.SingleInstance.LanguageService.IsNeedTranslate())
            {
                this.ComboBoxWatermark = RescueFlashContext.SingleInstance.LanguageService.Translate("Brand Name");
            }
            else
            {
                this.ComboBoxWatermark = "Brand Name";
            }

            this.IsLastStep = false;
            this.RootContainerVisiblity = System.Windows.Visibility.Visible;
        }



        protected override void OnConditionMatched(object sender, ConditionMatchedEventArgs e)
        {
            // Key and Value come from the item's Tag, so the request gets the untranslated brand
            // value even when ItemText shows a translation.
            var selectedValue = (e.Content as ListBoxItemViewModel).Tag as KeyValueModel;
            ResourceRequestModel requestModel = this.Tag as ResourceRequestModel;
            requestModel.AddParameter("brand", selectedValue.Key);
            requestModel.AddParameter("brandValue", selectedValue.Value);
            base.OnConditionMatched(sender, e);
        }

        protected override void OnConditionUnMatched(object sender, EventArgs e)
        {
            base.OnConditionUnMatched(sender, e);
            ResourceRequestModel requestModel = this.Tag as ResourceRequestModel;
            requestModel.RemoveParameter("brand");
            requestModel.RemoveParameter("brandValue");
        }
        /// <summary>
        /// Static, so loads from every instance of this step run one at a time.
        /// </summary>
        private static object lockLoadData = new object();
        protected override void LoadDatasAsyncTaskProcesser(params object[] parameter)
        {
            List<KeyValueModel> brands = new List<KeyValueModel>();
            // The cache key is the hash code of the first parameter turned into a string, e.g. a
            // hash of 12345 gives the key "12345".
            string selectedKey = parameter[0].GetHashCode().ToString();
            lock (lockLoadData)
            {
                HostProxy.CurrentDispatcher?.Invoke(() =>
                {
                    if (this.ComboBoxSelectedValue != null)
                    {
                        this.IsFireComboBoxSelectionChanged = false;
                    }
                    this.Reset();
                });

                if (!this.Cache.ContainsKey(selectedKey))
                {
                    brands = ResourceManager.SingleInstance.GetAllBrands(parameter[0].ToString());
                    // Nothing is cached for a null or empty result, so the next load with this key
                    // asks ResourceManager again, and the list stays empty after Reset.
                    if (brands == null || brands.Count == 0)
                    {
                        return;
                    }

                    // Sorted by Value before caching, so cached lists and freshly fetched lists
                    // show in the same order.
                    brands = brands.OrderBy(n => n.Value).ToList<KeyValueModel>();
                    this.Cache.Add(selectedKey, brands);
                }
                else {
                    brands = this.Cache[selectedKey] as List<KeyValueModel>;
                }

                HostProxy.CurrentDispatcher?.Invoke(() =>
                {
                    if (RescueFlashContext.SingleInstance.LanguageService.IsNeedTranslate())
                    {
                        brands.ForEach(n => this.StepComboBoxItemSource.Add(new ListBoxItemViewModel() { ItemText = RescueFlashContext.SingleInstance.LanguageService.Translate(n.Value), Tag = n }));
                    }
                    else
                    {
                        brands.ForEach(n => this.StepComboBoxItemSource.Add(new ListBoxItemViewModel() { ItemText = n.Value, Tag = n }));
                    }
                });
            }
        }
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// When the loader calls it, it runs inside the dispatcher Invoke, so the bound collection
        /// is cleared on the UI thread.
        /// </summary>
        public override void Reset()
        {
            this.RootContainerVisiblity = Visibility.Collapsed;
            this.ComboBoxSelectedValue = null;
            this.StepComboBoxItemSource.Clear();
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

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using evritra.mivenor.service.common.log;
using evritra.themes.generic.Command;

namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class ConditionMatchedEventArgs : EventArgs
    {
        public ConditionMatchedEventArgs(object content, string code = null, object extraData = null)
        {
            Content = content;
            this.code = code;
            this.extraData = extraData;
        }

        public object Content { get; private set; }

        /// <summary>How the match was made (the trigger type the service answered).</summary>
        public string code { get; private set; }

        /// <summary>What travels with the match to the later steps, e.g. the device info.</summary>
        public object extraData { get; private set; }
    }

    /// <summary>
    /// One step of the rescue selection: it loads its items on a worker task, and tells the next
    /// step through ConditionMatched / ConditionUnmatched when its choice is made or undone.
    /// </summary>
    public class RescueStepViewModel : RescueViewModelBase
    {
        private object content;
        private object tipsTitle;
        private object tipsContent;
        private bool isLastStep;
        private Visibility rootContainerVisiblity = Visibility.Collapsed;
        private Visibility nextStepIconVisiblity = Visibility.Hidden;

        public RescueStepViewModel()
        {
            TipsLinkClickCommand = new ReplayCommand(TipsLinkClickCommandHandler);
        }

        public event EventHandler<ConditionMatchedEventArgs> ConditionMatched;

        public event EventHandler ConditionUnmatched;

        private ObservableCollection<ListBoxItemViewModel> stepComboBoxItemSource = new ObservableCollection<ListBoxItemViewModel>();
        private bool isDataLoading;

        public ObservableCollection<ListBoxItemViewModel> StepComboBoxItemSource
        {
            get { return stepComboBoxItemSource; }
            set { stepComboBoxItemSource = value; OnPropertyChanged("StepComboBoxItemSource"); }
        }

        private RescueStepViewModel nextStep;

        /// <summary>
        /// The step that comes after this one; LastStep the one before. Setting it hands this
        /// step's matches to the next step and its unmatches on down the chain.
        /// </summary>
        public RescueStepViewModel NextStep
        {
            get { return nextStep; }
            set
            {
                if (nextStep != null)
                {
                    ConditionMatched -= nextStep.PrevStepMatchedHandler;
                    ConditionUnmatched -= nextStep.OnConditionUnMatched;
                }
                nextStep = value;
                if (value != null)
                {
                    ConditionMatched += value.PrevStepMatchedHandler;
                    ConditionUnmatched += value.OnConditionUnMatched;
                }
            }
        }

        public RescueStepViewModel LastStep { get; set; }

        /// <summary>True while the step loads its items.</summary>
        public bool IsDataLoading
        {
            get { return isDataLoading; }
            set { isDataLoading = value; OnPropertyChanged("IsDataLoading"); }
        }

        /// <summary>Loaded lists by key, so a choice made again is not asked again.</summary>
        public Dictionary<string, object> Cache { get; } = new Dictionary<string, object>();

        /// <summary>The task of the last LoadDatasAsync.</summary>
        public Task LoadingTask { get; private set; } = Task.FromResult(0);

        public ReplayCommand TipsLinkClickCommand { get; }

        public object Content
        {
            get { return content; }
            set { content = value; OnPropertyChanged("Content"); }
        }

        public object TipsTitle
        {
            get { return tipsTitle; }
            set { tipsTitle = value; OnPropertyChanged("TipsTitle"); }
        }

        public object TipsContent
        {
            get { return tipsContent; }
            set { tipsContent = value; OnPropertyChanged("TipsContent"); }
        }

        public bool IsLastStep
        {
            get { return isLastStep; }
            set { isLastStep = value; OnPropertyChanged("IsLastStep"); }
        }

        public Visibility RootContainerVisiblity
        {
            get { return rootContainerVisiblity; }
            set { rootContainerVisiblity = value; OnPropertyChanged("RootContainerVisiblity"); }
        }

        public Visibility NextStepIconVisiblity
        {
            get { return nextStepIconVisiblity; }
            set { nextStepIconVisiblity = value; OnPropertyChanged("NextStepIconVisiblity"); }
        }

        public void LoadDatasAsync(params object[] parameter)
        {
            LoadingTask = Task.Run(() =>
            {
                try
                {
                    LoadDatasAsyncTaskProcesser(parameter);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInstance.Error("Loading the step's data failed: " + ex);
                }
            });
        }

        protected virtual void LoadDatasAsyncTaskProcesser(params object[] parameter) { }

        protected void OnBeginDataLoading()
        {
            IsDataLoading = true;
        }

        protected void OnEndDataLoading()
        {
            IsDataLoading = false;
        }

        protected virtual void OnConditionMatched(object sender, ConditionMatchedEventArgs e)
        {
            ConditionMatched?.Invoke(sender, e);
        }

        protected virtual void OnConditionUnMatched(object sender, EventArgs e)
        {
            ConditionUnmatched?.Invoke(sender, e);
        }

        /// <summary>The step before this one has matched; e carries its choice.</summary>
        protected virtual void PrevStepMatchedHandler(object sender, ConditionMatchedEventArgs e) { }

        public virtual void TipsLinkClickCommandHandler(object data) { }

        public virtual void Reset() { }

        public virtual void Show()
        {
            RootContainerVisiblity = Visibility.Visible;
        }
    }
}

using System;
using System.Windows;
using evritra.themes.generic.Command;

namespace evritra.themes.generic.ViewModels
{
    /// <summary>
    /// What an LComboBox binds to: its watermark, selected value, filter of the typed keywords and
    /// the commands of selection, typing, drop-down and its "more" button.
    /// </summary>
    public class LComboBoxViewModel : ViewModelBase
    {
        private object comboBoxWatermark;
        private object comboBoxSelectedValue;
        private bool isEditable;
        private bool isDropDownEnabled = true;
        private Visibility comboBoxMoreButtonVisibility = Visibility.Collapsed;

        public LComboBoxViewModel()
        {
            SelectionChangedCommand = new ReplayCommand(SelectionChangedCommandHandler);
            ComboBoxTextChangedCommand = new ReplayCommand(ComboBoxTextChangedCommandHandler);
            ComboBoxMoreButtonCommand = new ReplayCommand(ComboBoxMoreButtonCommandHandler);
            ComboBoxDropDownOpenOrCloseCommand = new ReplayCommand(data => OnComboBoxDropDownOpenOrClose(true.Equals(data)));
        }

        /// <summary>The text shown for this view model as an item of a combo box.</summary>
        public string ItemText { get; set; }

        /// <summary>What the item stands for.</summary>
        public object Tag { get; set; }

        /// <summary>False makes the next selection change pass unhandled (it is set back to true then).</summary>
        public bool IsFireComboBoxSelectionChanged { get; set; } = true;

        /// <summary>Orders an item for the typed keywords: below zero hides it.</summary>
        public Func<object, string, int> ComboBoxFilter { get; set; }

        public object ComboBoxWatermark
        {
            get { return comboBoxWatermark; }
            set { comboBoxWatermark = value; OnPropertyChanged("ComboBoxWatermark"); }
        }

        public object ComboBoxSelectedValue
        {
            get { return comboBoxSelectedValue; }
            set { comboBoxSelectedValue = value; OnPropertyChanged("ComboBoxSelectedValue"); }
        }

        public bool IsEditable
        {
            get { return isEditable; }
            set { isEditable = value; OnPropertyChanged("IsEditable"); }
        }

        public bool IsDropDownEnabled
        {
            get { return isDropDownEnabled; }
            set { isDropDownEnabled = value; OnPropertyChanged("IsDropDownEnabled"); }
        }

        public Visibility ComboBoxMoreButtonVisibility
        {
            get { return comboBoxMoreButtonVisibility; }
            set { comboBoxMoreButtonVisibility = value; OnPropertyChanged("ComboBoxMoreButtonVisibility"); }
        }

        public ReplayCommand SelectionChangedCommand { get; }
        public ReplayCommand ComboBoxTextChangedCommand { get; }
        public ReplayCommand ComboBoxMoreButtonCommand { get; }
        public ReplayCommand ComboBoxDropDownOpenOrCloseCommand { get; }

        public virtual void SelectionChangedCommandHandler(object data) { }

        protected virtual void ComboBoxTextChangedCommandHandler(object args) { }

        protected virtual void ComboBoxMoreButtonCommandHandler(object args) { }

        protected virtual void OnComboBoxDropDownOpenOrClose(bool isOpened) { }
    }
}

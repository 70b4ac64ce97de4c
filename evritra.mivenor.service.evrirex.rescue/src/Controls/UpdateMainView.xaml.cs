using GoogleAnalytics;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.Entity;
using System.Windows;
using System.Windows.Controls;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    /// <summary>
    /// UpdateMainView.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateMainView : UserControl
    {
        public UpdateMainView()
        {
            InitializeComponent();
            // The view model loads its categories (and picks the first) when the view is shown.
            Loaded += (s, e) => ((evritra.themes.generic.ViewModels.ViewModelBase)DataContext).LoadData(null);
        }

        /// <summary>A step's choice goes to its view model's selection command.</summary>
        private void Step_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            ((evritra.themes.generic.ViewModels.LComboBoxViewModel)combo.DataContext).SelectionChangedCommand.Execute(combo.SelectedItem);
        }

        /// <summary>A step's tips popup follows the window when it moves.</summary>
        private void TipsPopup_Initialized(object sender, System.EventArgs e)
        {
            new AutoRepositionPopupBehavior().Attach((System.Windows.Controls.Primitives.Popup)sender);
        }

        private void btnGoUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The member names Method and Parameter are read dynamically by the receiver, so a
            // misspelling fails only at run time.
            dynamic Parameter = new System.Dynamic.ExpandoObject();
            Parameter.Method = "ChangeView";
            Parameter.Parameter = "VibFlash";
            // The analytics event is sent only after this call returns.
            RescueFlashContext.SingleInstance.FrameCallback(string.Empty, Parameter);
            ((SimpleTracker)Plugin.Tracker).Send(HitBuilder.CreateCustomEvent(Plugin.Category, "goUpdateBtnClick", "go update button click",0).Build());
        }
    }
}

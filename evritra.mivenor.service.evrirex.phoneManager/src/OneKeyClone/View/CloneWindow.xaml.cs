/*
 * Hosts the clone wizard, whose pages are the UserControls inside wndFrame. The routed NavigateCmd
 * switches between these pages by name. On Loaded the window creates a CloneMgrViewModelEx,
 * initializes it with itself and makes it the DataContext. Navigation is refused while the device
 * selection page is visible and lacks a source or target. Arriving at cpyView starts its
 * animation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using evritra.mivenor.service.evrirex.phoneManager.ViewModels;
using evritra.mivenor.service.evrirex.phoneManager.OneKeyClone.ViewMode;
using evritra.mivenor.service.evrirex.phoneManager.OneKeyClone;

namespace evritra.mivenor.service.evrirex.phoneManager.OneKeyClone.View
{
    /// <summary>
    /// CloneWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CloneWindow : Window
    {
        /// <summary>
        /// Static, so elements can refer to one shared command. The binding added in the
        /// constructor routes each execution to OnNavigateCmd.
        /// </summary>
        public static ICommand NavigateCmd =new RoutedCommand();
        public CloneWindow()
        {
            this.InitializeComponent();
            this.CommandBindings.Add(new CommandBinding(NavigateCmd, OnNavigateCmd));
            this.Loaded += CloneWindow_Loaded;
        }

        void CloneWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Created on Loaded rather than in the constructor, so ViewModel is null until the
            // window has loaded.
            this.ViewModel = new CloneMgrViewModelEx();
            this.ViewModel.Init(this);
            this.SetValue(DataContextProperty, this.ViewModel);
        }

        public CloneMgrViewModelEx ViewModel { get; set; }

        private void OnNavigateCmd(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is the Name of the page to show.
            string uri = e.Parameter.ToString() ;
            if (string.IsNullOrEmpty(uri))
            {
                return;
            }
            // Leaving the device selection needs both a source and a target.
            if (this.selectView.Visibility == Visibility.Visible && !this.selectView.GetCanProcessNext())
            {
                return;
            }
            this.ShowView(uri);
            // The animation starts only after ShowView has made cpyView visible.
            if (uri == this.cpyView.Name)
            {
                this.cpyView.Animation();
            }
        }

        public void ShowView(string name)
        {
            // Only UserControl children are toggled, and every other child keeps its visibility. A
            // name that matches no page collapses all of them.
            foreach (object o in this.wndFrame.Children)
            {
                if (o is UserControl)
                {
                    (o as UserControl).Visibility = (o as UserControl).Name == name ? Visibility.Visible : Visibility.Collapsed ;
                }
            }
        }

        private void OnWndMove(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}

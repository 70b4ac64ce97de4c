/*
 * Code-behind for the main window. It exposes two dependency properties for bindings: a handle
 * value MyIntPtr and a StepModel view model. The loaded, size-changed and location-changed
 * handlers add nothing beyond the base call. MovePopupView makes an open popup recalculate its
 * position by calling Popup's non-public UpdatePosition through reflection. It does nothing for a
 * null popup or a closed one.
 */
using evritra.mivenor.service.evrirex.rescue.ViewModels;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace evritra.mivenor.service.evrirex.rescue
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Registered with IntPtr.Zero as the default, so it reads zero until something sets it.
        /// </summary>
        public static readonly DependencyProperty MyIntPtrProperty = DependencyProperty.Register(
          "MyIntPtr", typeof(IntPtr), typeof(MainWindow), new PropertyMetadata(IntPtr.Zero));

        public IntPtr MyIntPtr
        {
            get { return (IntPtr)GetValue(MyIntPtrProperty); }
            set { SetValue(MyIntPtrProperty, value); }
        }
        /// <summary>
        /// Defaults to null until a view model is assigned or bound.
        /// </summary>
        public static readonly DependencyProperty StepModelProperty = DependencyProperty.Register(
              "StepModel", typeof(ResourceMatchingStepHostViewModel), typeof(MainWindow), new PropertyMetadata(null));

        public MainWindow()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
        }
        private void MovePopupView(Popup p)
        {
            if (p == null)
                return;

            if (p.IsOpen)
            {
                // The method is looked up by name on every call. Only an open popup has an
                // on-screen position to refresh.
                var mi = typeof(Popup).GetMethod("UpdatePosition", BindingFlags.Instance | BindingFlags.NonPublic);
                mi.Invoke(p, null);
            }
        }

        public ResourceMatchingStepHostViewModel StepModel
        {
            get { return (ResourceMatchingStepHostViewModel)GetValue(StepModelProperty); }
            set { SetValue(StepModelProperty, value); }
        }
    }
}

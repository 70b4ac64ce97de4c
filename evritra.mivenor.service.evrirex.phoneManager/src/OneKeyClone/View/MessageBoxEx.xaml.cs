/*
 * A dialog window that is its own DataContext, so its XAML can bind to CloseCmd. Cancel and Submit
 * set DialogResult to false or true. When the window was opened with ShowDialog, setting
 * DialogResult closes it and returns that value. CloseCmd closes the window without setting a
 * result. Pressing the mouse button on the window lets the user drag it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace evritra.mivenor.service.evrirex.phoneManager.OneKeyClone.View
{
    /// <summary>
    /// MessageBoxEx.xaml 的交互逻辑
    /// </summary>
    public partial class MessageBoxEx : Window
    {
        /// <summary>
        /// A new RoutedCommand is made for each instance and bound to this window only.
        /// </summary>
        public ICommand CloseCmd { get; set; }
        public MessageBoxEx()
        {
            InitializeComponent();
            CloseCmd = new RoutedCommand();
            this.CommandBindings.Add(new CommandBinding(CloseCmd, (object sender,ExecutedRoutedEventArgs e)=>{
                this.Close();
            }));
            this.SetValue(MessageBoxEx.DataContextProperty, this); 
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        private void OnSubmit(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void OnWindowMove(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}

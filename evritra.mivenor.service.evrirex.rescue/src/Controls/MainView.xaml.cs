/*
 * On Loaded, the view gives the shared MessageBoxHelper instance its message-box implementation,
 * so code reading MessageBoxHelper.Instance.Message gets it only after this view has loaded.
 */
using evritra.mivenor.service.framework.smartdevice;
using System.Windows;
using System.Windows.Controls;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    public partial class MainView : UserControl
    {

        public MainView()
        {
            InitializeComponent();
            Loaded += MainView_Loaded;
        }

        private void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            MessageBoxHelper.Instance.Message = (IMessageBox)flash.common.Messagebox.Instance;
        }

        private Window GetFirstParentWindow(FrameworkElement element)
        {
            if (element == null)
            {
                return null;
            }
            if (element.Parent == null)
            {
                return null;
            }

            Window win = element.Parent as Window;
            if (win != null)
            {
                return win;
            }

            // Walks up the logical Parent links recursively and returns null if the chain ends
            // before a Window; the cast throws if a parent is not a FrameworkElement.
            return GetFirstParentWindow((FrameworkElement)element.Parent);
        }

        public void Dispose()
        {

        }
    }
}

/*
 * Code-behind for a user control; its constructor only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    /// <summary>
    /// FlashListView.xaml 的交互逻辑
    /// </summary>
    public partial class FlashListView : UserControl
    {
        public FlashListView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a user control that only loads its XAML layout. Its data comes from the
 * DataContext it is given or inherits.
 */
using System.Windows;
using System.Windows.Controls;

using evritra.mivenor.service.evrirex.phoneManager.ViewModels;
using evritra.mivenor.service.evrirex.phoneManager.OneKeyClone;


namespace evritra.mivenor.service.evrirex.phoneManager.OneKeyClone.View
{
    /// <summary>
    /// SourceDetialview.xaml 的交互逻辑
    /// </summary>
    public partial class SourceDetialview : UserControl
    {
        public SourceDetialview()
        {
            InitializeComponent();
        }
    }
}

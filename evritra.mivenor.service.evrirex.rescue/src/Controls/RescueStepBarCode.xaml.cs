/*
 * Code-behind for a user control; its constructor only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    /// <summary>
    /// RescueStepBarCode.xaml 的交互逻辑
    /// </summary>
    public partial class RescueStepBarCode : UserControl
    {
        public RescueStepBarCode()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;
using evritra.themes.generic.Controls.Windows;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    /// <summary>Lists the user's registered devices to match one.</summary>
    public partial class DeviceAutoMatchView : UserControl
    {
        public DeviceAutoMatchView()
        {
            InitializeComponent();
        }
    }

    public partial class DeviceDetailView : UserControl
    {
        public DeviceDetailView()
        {
            InitializeComponent();
        }
    }

    /// <summary>Shown while a registered device's firmware is matched.</summary>
    public partial class AutoMatchLoadingWindow : EvritraWindow
    {
        public AutoMatchLoadingWindow()
        {
            InitializeComponent();
        }
    }
}

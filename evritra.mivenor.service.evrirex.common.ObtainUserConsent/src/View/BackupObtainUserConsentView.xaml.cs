using System.Windows.Controls;

namespace evritra.mivenor.service.evrirex.common.ObtainUserConsent.View
{
    public partial class BackupObtainUserConsentView : UserControl
    {
        public BackupObtainUserConsentView()
        {
            InitializeComponent();
        }
    }
}

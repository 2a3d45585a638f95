using System.Windows.Controls;

namespace NORBETRA.Configurator.SecurityOffline
{
    /// <summary>
    /// Shows the keyword control of OfflineSecurityViewModel.
    /// </summary>
    public partial class OfflineSecurityView : UserControl
    {
        public OfflineSecurityView()
        {
            InitializeComponent();
        }
    }
}

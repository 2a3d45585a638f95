using System.Windows.Controls;

namespace NORBETRA.Configurator.FirmwareUpdate
{
    public partial class FirmwareUpdateView : UserControl
    {
        public FirmwareUpdateView()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace NORBETRA.Configurator.Generated
{
    public partial class GeneratedView : UserControl
    {
        public GeneratedView()
        {
            InitializeComponent();
        }
    }
}

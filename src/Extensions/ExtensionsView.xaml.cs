using System.Windows.Controls;

namespace NORBETRA.Configurator.Extensions
{
    public partial class ExtensionsView : UserControl
    {
        public ExtensionsView()
        {
            InitializeComponent();
        }
    }
}

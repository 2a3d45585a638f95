using System.Windows.Controls;

namespace NORBETRA.Configurator.FloatingComponents
{
    public partial class FloatingComponentView : UserControl
    {
        public FloatingComponentView()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace NORBETRA.Configurator.Menu
{
    public partial class MenuView : UserControl
    {
        public MenuView()
        {
            InitializeComponent();
        }
    }
}

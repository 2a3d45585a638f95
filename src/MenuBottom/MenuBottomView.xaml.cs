using System.Windows.Controls;

namespace NORBETRA.Configurator.MenuBottom
{
    /// <summary>
    /// Interaction logic for MenuBottomView.xaml
    /// </summary>
    public partial class MenuBottomView : UserControl
    {
        public MenuBottomView()
        {
            // Loads the XAML-defined layout.
            InitializeComponent();
        }
    }
}

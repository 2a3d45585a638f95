/*
 * Code-behind for the iButton log scenario view; its constructor only loads the markup.
 */
using System.Windows.Controls;

namespace NORBETRA.Configurator.IButtonLogScenario
{
    /// <summary>
    /// Interaction logic for IbuttonLogScenarioView.xaml
    /// </summary>
    public partial class IbuttonLogScenarioView : UserControl
    {
        public IbuttonLogScenarioView()
        {
            InitializeComponent();
        }
    }
}

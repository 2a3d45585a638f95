/*
 * Code-behind for the wizard view; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace NORBETRA.Configurator.ConfiguratorWizard
{
    public partial class ConfiguratorWizardView : UserControl
    {
        public ConfiguratorWizardView()
        {
            InitializeComponent();
        }
    }
}

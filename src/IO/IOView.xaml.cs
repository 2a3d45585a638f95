using System.Windows;
using System.Windows.Controls;

namespace NORBETRA.Configurator.IO
{
    /// <summary>
    /// Interaction logic for IOView.xaml
    /// </summary>
    public partial class IoView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// All behaviour comes from the bound IoViewModel; the view only loads its XAML.
        /// </summary>
        public IoView()
        {
            InitializeComponent();
        }
    }
}

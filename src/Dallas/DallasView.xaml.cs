/*
 * Code-behind for the Dallas view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace NORBETRA.Configurator.Dallas
{
    public partial class DallasView : UserControl
    {
        public DallasView()
        {
            InitializeComponent();
        }
    }
}

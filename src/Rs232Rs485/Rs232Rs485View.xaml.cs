/*
 * Code-behind for the RS232/RS485 user control; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace NORBETRA.Configurator.Rs232Rs485
{
    public partial class Rs232Rs485View : UserControl
    {
        public Rs232Rs485View()
        {
            InitializeComponent();
        }
    }
}

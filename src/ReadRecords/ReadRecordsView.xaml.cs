/*
 * Code-behind for the read-records user control; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace NORBETRA.Configurator.ReadRecords
{
    public partial class ReadRecordsView : UserControl
    {
        public ReadRecordsView()
        {
            InitializeComponent();
        }
    }
}

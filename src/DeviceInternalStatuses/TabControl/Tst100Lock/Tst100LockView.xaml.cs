/*
 * Code-behind for a WPF user control that only loads the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace NORBETRA.Configurator.DeviceInternalStatuses.TabControl.Tst100Lock
{
    /// <summary>
    /// Interaction logic for Tst100LockView.xaml
    /// </summary>
    public partial class Tst100LockView : UserControl
    {
        public Tst100LockView()
        {
            // Builds the XAML-declared elements, without which the control stays empty.
            InitializeComponent();
        }
    }
}

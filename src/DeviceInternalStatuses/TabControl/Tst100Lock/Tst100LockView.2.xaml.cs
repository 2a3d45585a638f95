using System.Windows.Controls;

namespace NORBETRA.Configurator.DeviceInternalStatuses.TabControl.Tst100Lock
{
    public partial class Tst100LockView : UserControl
    {
        /// <summary>
        /// Hosts the lock controls bound to its view model.
        /// </summary>
        public Tst100LockView()
        {
            InitializeComponent();
        }
    }
}

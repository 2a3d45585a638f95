using System.Collections.Generic;
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.DeviceInternalStatuses.TabControl.FmsStatuses
{
    /// <summary>
    /// Backs the FMS tab: the FMS I/O elements with their last values.
    /// </summary>
    public class FmsStatusesViewModel : ViewModel
    {
        private ICollection<InternalStatus> _fmsIoItemStatuses;

        public ICollection<InternalStatus> FmsIoItemStatuses
        {
            get => _fmsIoItemStatuses;
            set => SetProperty(ref _fmsIoItemStatuses, value);
        }
    }
}

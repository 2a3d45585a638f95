using System.Collections.Generic;
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.DeviceInternalStatuses.TabControl.IoStatuses
{
    /// <summary>
    /// Backs the I/O tab: the configured I/O elements with their last values.
    /// </summary>
    public class IoStatusesViewModel : ViewModel
    {
        private ICollection<InternalStatus> _ioItemStatuses;

        public ICollection<InternalStatus> IoItemStatuses
        {
            get => _ioItemStatuses;
            set => SetProperty(ref _ioItemStatuses, value);
        }
    }
}

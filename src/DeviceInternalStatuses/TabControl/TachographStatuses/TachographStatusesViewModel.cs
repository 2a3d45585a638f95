using System.Collections.Generic;
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.DeviceInternalStatuses.TabControl.TachographStatuses
{
    /// <summary>
    /// Backs the tachograph tab: the tachograph I/O elements with their last values.
    /// </summary>
    public class TachographStatusesViewModel : ViewModel
    {
        private ICollection<InternalStatus> _tachographIoItemStatuses;

        public ICollection<InternalStatus> TachographIoItemStatuses
        {
            get => _tachographIoItemStatuses;
            set => SetProperty(ref _tachographIoItemStatuses, value);
        }
    }
}

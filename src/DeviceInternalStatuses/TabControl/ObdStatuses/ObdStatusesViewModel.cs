using System.Collections.Generic;
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.DeviceInternalStatuses.TabControl.ObdStatuses
{
    /// <summary>
    /// Backs the OBD tab: the vehicle's OBD statuses and the I/O elements read over OBD.
    /// </summary>
    public class ObdStatusesViewModel : ViewModel
    {
        private InternalStatus _obdVin;
        private InternalStatus _obdProtocol;
        private InternalStatus _obdIcVersion;
        private ICollection<InternalStatus> _ioItemExternalStatuses;

        public InternalStatus ObdVin { get => _obdVin; set => SetProperty(ref _obdVin, value); }

        public InternalStatus ObdProtocol { get => _obdProtocol; set => SetProperty(ref _obdProtocol, value); }

        public InternalStatus ObdIcVersion { get => _obdIcVersion; set => SetProperty(ref _obdIcVersion, value); }

        public ICollection<InternalStatus> IoItemExternalStatuses { get => _ioItemExternalStatuses; set => SetProperty(ref _ioItemExternalStatuses, value); }
    }
}

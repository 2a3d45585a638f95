using System.Collections.Generic;
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.DeviceInternalStatuses.TabControl.Gnss
{
    /// <summary>
    /// Backs the GNSS tab: the statuses of the last poll, read by key.
    /// </summary>
    public class GnssViewModel : ViewModel
    {
        private Dictionary<uint, InternalStatus> _internalStatuses;

        public Dictionary<uint, InternalStatus> InternalStatuses
        {
            get => _internalStatuses;
            set => SetProperty(ref _internalStatuses, value);
        }
    }
}

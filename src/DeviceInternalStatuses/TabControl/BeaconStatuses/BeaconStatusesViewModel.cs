using Jalterex.WPF.Base;
using NORBETRA.Configurator.DeviceInternalStatuses.Beacons;

namespace NORBETRA.Configurator.DeviceInternalStatuses.TabControl.BeaconStatuses
{
    /// <summary>
    /// Backs the beacons tab: the beacons the device sees.
    /// </summary>
    public class BeaconStatusesViewModel : ViewModel
    {
        private BeaconsModel _beaconsModel;

        public BeaconsModel BeaconsModel
        {
            get => _beaconsModel;
            set => SetProperty(ref _beaconsModel, value);
        }
    }
}

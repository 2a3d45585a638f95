using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.DeviceInternalStatuses.Douts
{
    /// <summary>
    /// One digital output; State notifies, since the Maintenance tab flips it on a toggle.
    /// </summary>
    public class Dout : Model
    {
        private int _id;
        private DoutState _state;

        public int Id { get => _id; set => SetProperty(ref _id, value); }
        public DoutState State { get => _state; set => SetProperty(ref _state, value); }
    }
}

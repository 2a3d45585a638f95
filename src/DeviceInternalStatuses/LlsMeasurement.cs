using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.DeviceInternalStatuses
{
    /// <summary>
    /// One calibration point that pairs a user-entered value with the matching device reading.
    /// </summary>
    public class LlsMeasurement : Model
    {
        private double _userValue;
        private double _deviceValue;

        public double UserValue { get => _userValue; set => SetProperty(ref _userValue, value); }
        public double DeviceValue { get => _deviceValue; set => SetProperty(ref _deviceValue, value); }
    }
}

using Configuration.Generator.Configuration.ModelConfiguration;

namespace NORBETRA.Configurator.DeviceInternalStatuses
{
    /// <summary>
    /// Pairs a status parameter id with a hardware info option, keeping both values as given.
    /// </summary>
    public class HardwareExceptionItem
    {
        public uint ParameterId { get; }
        public string HardwareInfoParameter { get; }

        public HardwareExceptionItem(uint parameterId, string hardwareInfoParameter)
        {
            ParameterId = parameterId;
            HardwareInfoParameter = hardwareInfoParameter;
        }
    }
}

/*
 * On or off state of one digital output; OFF is zero.
 */
namespace NORBETRA.Configurator.DeviceInternalStatuses.Douts
{
    public enum DoutState
    {
        OFF,
        ON
    }
}

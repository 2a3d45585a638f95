/*
 * Which external I/O status set applies: none, CAN or OBD.
 */
namespace NORBETRA.Configurator.DeviceInternalStatuses
{
    public enum IoStatusesType
    {
        None,
        Can,
        Obd
    }
}

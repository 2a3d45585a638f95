/*
 * Picks the CAN, OBD or no I/O status set from keyed statuses and a support flag.
 */
using System.Collections.Generic;

namespace NORBETRA.Configurator.DeviceInternalStatuses
{
    public interface IIoStatusesTypeValidator
    {
        IoStatusesType Validate(Dictionary<uint, InternalStatus> internalStatuses, bool lvCanObdPresenceSupported);
    }
}

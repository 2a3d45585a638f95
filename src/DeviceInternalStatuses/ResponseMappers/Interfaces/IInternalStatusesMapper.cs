/*
 * Contract for turning reply values into statuses keyed by unsigned status key, given
 * hardwareInfoContainsH3.
 */
using System.Collections.Generic;
using SerialPortWrapper;

namespace NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Interfaces
{
    public interface IInternalStatusesMapper
    {
        Dictionary<uint, InternalStatus> Map(IEnumerable<ResponseValue> response, bool hardwareInfoContainsH3);
    }
}

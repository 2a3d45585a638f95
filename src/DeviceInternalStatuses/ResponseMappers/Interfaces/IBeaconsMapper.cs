/*
 * Contract for reading the beacon list out of the response values of one status reply.
 */
using System.Collections.Generic;
using NORBETRA.Configurator.DeviceInternalStatuses.Beacons;
using SerialPortWrapper;

namespace NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Interfaces
{
    public interface IBeaconsMapper
    {
        BeaconsModel Map(List<ResponseValue> response);
    }
}

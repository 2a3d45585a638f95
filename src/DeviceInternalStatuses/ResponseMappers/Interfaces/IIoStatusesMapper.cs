/*
 * Contract for building the I/O statuses from a reply, the configured I/O elements and the
 * internal statuses already keyed by status key, with the tst100LockFunctionality flag passed
 * along.
 */
using System.Collections.Generic;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Results;
using SerialPortWrapper;

namespace NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Interfaces
{
    public interface IIoStatusesMapper
    {
        MappedIoStatuses Map(List<ResponseValue> response, IEnumerable<IoConfiguration> ioConfigurations, Dictionary<uint, InternalStatus> internalStatuses, bool tst100LockFunctionality);
    }
}

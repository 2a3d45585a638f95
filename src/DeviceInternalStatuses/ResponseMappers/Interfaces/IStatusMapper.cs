/*
 * Contract for mapping one whole status reply into MappedStatuses, given the configured I/O
 * elements and the same flags that the per-tab mapper contracts take: dynamicDoutsSupported,
 * hardwareInfoContainsH3 and tst100LockFunctionality.
 */
using System.Collections.Generic;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Results;
using SerialPortWrapper;

namespace NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Interfaces
{
    public interface IStatusMapper
    {
        MappedStatuses Map(List<ResponseValue> response, List<IoConfiguration> ioConfigurations, bool dynamicDoutsSupported, bool hardwareInfoContainsH3, bool tst100LockFunctionality);
    }
}

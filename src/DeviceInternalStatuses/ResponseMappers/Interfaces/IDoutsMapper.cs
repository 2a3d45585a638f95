/*
 * Contract for reading the digital output list from status reply values, given the
 * dynamicDoutsSupported flag.
 */
using System.Collections.Generic;
using NORBETRA.Configurator.DeviceInternalStatuses.Douts;
using SerialPortWrapper;

namespace NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Interfaces
{
    public interface IDoutsMapper
    {
        ICollection<Dout> Map(List<ResponseValue> responseValues, bool dynamicDoutsSupported);
    }
}

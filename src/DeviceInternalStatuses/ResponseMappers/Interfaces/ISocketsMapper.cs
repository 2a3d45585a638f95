/*
 * Contract for reading the device's server socket rows from the response values of one status
 * reply.
 */
using System.Collections.Generic;
using NORBETRA.Configurator.DeviceInternalStatuses.Sockets.Model;
using SerialPortWrapper;

namespace NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Interfaces
{
    public interface ISocketsMapper
    {
        ICollection<SocketsModelBase> Map(List<ResponseValue> response);
    }
}

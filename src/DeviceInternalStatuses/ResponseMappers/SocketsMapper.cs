using System.Collections.Generic;
using System.Linq;
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Interfaces;
using NORBETRA.Configurator.DeviceInternalStatuses.Sockets.Model;
using SerialPortWrapper;
using UI.Core.Communication.Responses.AdvancedResponses;

namespace NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers
{
    /// <summary>
    /// Reads the socket statuses, keys 0x205 to 0x21C, one per socket in key order. A value
    /// "TCP:Connected" gives type "TCP" and state "Connected"; a value without ':' has no type.
    /// </summary>
    public class SocketsMapper : ISocketsMapper
    {
        private const uint FirstSocketKey = 0x205;
        private const uint LastSocketKey = 0x21C;

        public ICollection<SocketsModelBase> Map(List<ResponseValue> response)
        {
            return response
                .Where(x => x.Key is uint key && key >= FirstSocketKey && key <= LastSocketKey && x.Value is StatusData)
                .OrderBy(x => (uint)x.Key)
                .Select(x =>
                {
                    var text = ((StatusData)x.Value).ConvertedValue?.ToString() ?? string.Empty;
                    var separator = text.IndexOf(':');
                    return new SocketsModelBase
                    {
                        SocketLabel = $"Socket {(uint)x.Key - FirstSocketKey + 1}",
                        Type = separator < 0 ? null : text.Substring(0, separator),
                        Socket = separator < 0 ? text : text.Substring(separator + 1)
                    };
                })
                .ToList();
        }
    }
}

/*
 * Carries the separate mapper results side by side: keyed internal statuses, socket rows, beacons,
 * digital outputs and I/O statuses.
 */
using System.Collections.Generic;
using NORBETRA.Configurator.DeviceInternalStatuses.Beacons;
using NORBETRA.Configurator.DeviceInternalStatuses.Douts;
using NORBETRA.Configurator.DeviceInternalStatuses.Sockets.Model;

namespace NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Results
{
    /// <summary>
    /// Everything one status reply yields, one property per status tab.
    /// </summary>
    public class MappedStatuses
    {
        /// <summary>
        /// Keyed by the unsigned status key, the same key type the socket and beacon mappers match
        /// on.
        /// </summary>
        public Dictionary<uint, InternalStatus> InternalStatuses { get; set; }
        public ICollection<SocketsModelBase> SocketsStatuses { get; set; }
        public BeaconsModel BeaconsStatuses { get; set; }
        public ICollection<Dout> DoutsStatuses { get; set; }
        public MappedIoStatuses IoStatuses { get; set; }
    }
}

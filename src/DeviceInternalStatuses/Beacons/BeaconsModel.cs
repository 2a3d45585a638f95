/*
 * The beacons one status reply yields; starts as an empty list.
 */
using System.Collections.Generic;

namespace NORBETRA.Configurator.DeviceInternalStatuses.Beacons
{
    public class BeaconsModel
    {
        public ICollection<Beacon> Beacons { get; set; } = new List<Beacon>();
    }
}

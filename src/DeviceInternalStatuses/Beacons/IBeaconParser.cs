/*
 * Contract for turning raw beacon status bytes into beacon entries.
 */
using System.Collections.Generic;

namespace NORBETRA.Configurator.DeviceInternalStatuses.Beacons
{
    public interface IBeaconParser
    {
        ICollection<Beacon> Parse(byte[] data);
    }
}

using System;
using System.Collections.Generic;

namespace NORBETRA.Configurator.DeviceInternalStatuses.Beacons
{
    /// <summary>
    /// Reads beacon records laid end to end: one length byte, that many id bytes, then the signal
    /// strength as a signed byte. A cut-off record at the end is dropped.
    /// </summary>
    public class BeaconParser : IBeaconParser
    {
        public ICollection<Beacon> Parse(byte[] data)
        {
            var beacons = new List<Beacon>();
            var position = 0;
            while (data != null && position < data.Length && position + data[position] + 1 < data.Length)
            {
                var idLength = data[position];
                beacons.Add(new Beacon
                {
                    Id = Convert.ToHexString(data, position + 1, idLength),
                    Rssi = (sbyte)data[position + idLength + 1]
                });
                position += idLength + 2;
            }
            return beacons;
        }
    }
}

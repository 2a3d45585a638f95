/*
 * Builds a BeaconsModel from one status reply by finding the 0x312 entry and passing its raw bytes
 * to the injected beacon parser.
 */
using System.Collections.Generic;
using System.Linq;
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Interfaces;
using SerialPortWrapper;
using UI.Core.Communication.Responses.AdvancedResponses;

namespace NORBETRA.Configurator.DeviceInternalStatuses.Beacons
{
    /// <summary>
    /// Reads the visible beacons from status key 0x312; without it the list is empty.
    /// </summary>
    public class BeaconsMapper : IBeaconsMapper
    {
        private const uint BeaconsKey = 0x312;
        private readonly IBeaconParser _beaconParser;

        public BeaconsMapper(IBeaconParser beaconParser)
        {
            _beaconParser = beaconParser;
        }

        public BeaconsModel Map(List<ResponseValue> response)
        {
            // The key must be a boxed uint, so an int key 0x312 does not match; a value that is
            // not StatusData also gives null.
            var beacons = response.FirstOrDefault(x => x.Key is uint key && key == BeaconsKey).Value as StatusData;
            // A null beacons entry gives an empty list rather than a null one.
            return new BeaconsModel { Beacons = beacons == null ? new List<Beacon>() : _beaconParser.Parse(beacons.ByteValue) };
        }
    }
}

// Stand-in for the device itself: the locks, 1-Wire sensors and iButtons attached to it.
using System.Collections.Generic;
using UI.Core.Communication.Models;
using UI.Core.Helpers.Enums;

namespace UI.Core.Device.Simulation
{
    public partial class SimulatedDevice
    {
        /// <summary>Locks in radio range by their number (the lock number parameter).</summary>
        public Dictionary<string, SimulatedLock> Locks { get; } = new Dictionary<string, SimulatedLock>();

        /// <summary>Ids of the sensors found on the bus, by sensor type.</summary>
        public Dictionary<SensorType, List<ulong>> SensorIds { get; } = new Dictionary<SensorType, List<ulong>>();

        /// <summary>Ids of the iButtons logged in.</summary>
        public List<ulong> LoginIds { get; } = new List<ulong>();
    }

    /// <summary>A lock the device talks to.</summary>
    public class SimulatedLock
    {
        public string Password { get; set; } = string.Empty;

        public TstStatus Status { get; set; } = TstStatus.Locked;

        public int BatteryLevel { get; set; }

        public bool Connected { get; set; }
    }
}

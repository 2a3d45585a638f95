// Stand-in for the device itself: its debug log and accelerometer.
using System.Collections.Generic;

namespace UI.Core.Device.Simulation
{
    public partial class SimulatedDevice
    {
        /// <summary>Log lines the device prints; a log capture takes them.</summary>
        public List<string> LogLines { get; } = new List<string>();

        /// <summary>Accelerometer samples (x, y, z) the device measures while a capture runs.</summary>
        public List<short[]> AccSamples { get; } = new List<short[]>();

        /// <summary>Whether an accelerometer capture is running.</summary>
        public bool AccCaptureRunning { get; set; }

        /// <summary>Samples of the last finished accelerometer capture, ready to upload.</summary>
        public List<short[]> AccCaptured { get; } = new List<short[]>();
    }
}

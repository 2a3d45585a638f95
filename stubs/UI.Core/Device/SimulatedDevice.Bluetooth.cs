// Stand-in for the device itself: its Bluetooth radio with the devices in range, found and paired.
using System.Collections.Generic;
using UI.Core.Communication;

namespace UI.Core.Device.Simulation
{
    public partial class SimulatedDevice
    {
        /// <summary>Classic Bluetooth devices in range: address to name.</summary>
        public Dictionary<string, string> BluetoothNearby { get; } = new Dictionary<string, string>();

        /// <summary>PINs the devices in range ask for when paired, by address; a device not listed pairs without one.</summary>
        public Dictionary<string, string> BluetoothPins { get; } = new Dictionary<string, string>();

        /// <summary>Devices the last scan found: address to name.</summary>
        public Dictionary<string, string> BluetoothDiscovered { get; } = new Dictionary<string, string>();

        /// <summary>Paired devices: address to name.</summary>
        public Dictionary<string, string> BluetoothPaired { get; } = new Dictionary<string, string>();

        public bool BluetoothDiscoverable { get; set; }

        public bool BluetoothScanRunning { get; set; }

        /// <summary>Address of the device being paired.</summary>
        public string PairingAddress { get; set; }

        public BluetoothPairingState PairingState { get; set; } = BluetoothPairingState.Bluetoothpair_Idle;

        /// <summary>Bluetooth Low Energy devices in range.</summary>
        public List<SimulatedBleDevice> BleDevices { get; } = new List<SimulatedBleDevice>();
    }

    public class SimulatedBleDevice
    {
        public byte[] Address { get; set; }

        public int SignalStrength { get; set; }

        public string Name { get; set; }

        public List<SimulatedBleService> Services { get; } = new List<SimulatedBleService>();
    }

    public class SimulatedBleService
    {
        public byte[] Uuid { get; set; }

        /// <summary>Characteristic uuid with its property byte.</summary>
        public List<KeyValuePair<byte[], byte>> Characteristics { get; } = new List<KeyValuePair<byte[], byte>>();
    }
}

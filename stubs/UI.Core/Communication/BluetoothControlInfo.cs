// Stand-in for UI.Core's Bluetooth control replies: scan state, pairing state and device lists.
using System.Collections.Generic;

namespace UI.Core.Communication
{
    public enum BluetoothPairingState
    {
        Bluetoothpair_Idle,
        Bluetoothpair_Pin,
        Bluetoothpair_Paired,
        Bluetoothpair_Connected
    }

    /// <summary>A reply to a Bluetooth control request.</summary>
    public abstract class BluetoothControlInfo
    {
    }

    public class BluetoothControlInfoScanState : BluetoothControlInfo
    {
        public BluetoothControlInfoScanState(bool running)
        {
            Running = running;
        }

        public bool Running { get; }
    }

    public class BluetoothControlInfoPairingState : BluetoothControlInfo
    {
        public BluetoothControlInfoPairingState(BluetoothPairingState state)
        {
            State = state;
        }

        public BluetoothPairingState State { get; }
    }

    /// <summary>Devices by address with their names.</summary>
    public class BluetoothControlInfoDevList : BluetoothControlInfo
    {
        public BluetoothControlInfoDevList(Dictionary<string, string> list)
        {
            List = list;
        }

        public Dictionary<string, string> List { get; }
    }
}

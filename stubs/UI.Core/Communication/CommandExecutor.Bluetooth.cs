// Stand-in for UI.Core's device link: the device's Bluetooth radio (scan, pairing, paired list, Low Energy devices), answered from the SimulatedDevice.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Communication;
using UI.Core.Device.Simulation;
using UI.Core.Helpers.Types;
using UI.Core.Interfaces;

namespace UI.Core
{
    public partial class CommandExecutor : IBluetoothDiscoverable
    {
        public async Task<Result> EnableDiscoverable(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            Device.BluetoothDiscoverable = true;
            return Result.Ok();
        }

        /// <summary>Starts a scan with an empty found list; each scan state query finds one more device in range until all are found.</summary>
        public async Task<Result> StartScan(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            Device.BluetoothDiscovered.Clear();
            Device.BluetoothScanRunning = true;
            return Result.Ok();
        }

        public async Task<Result> StopScan(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            Device.BluetoothScanRunning = false;
            return Result.Ok();
        }

        public async Task<Result<BluetoothControlInfo>> GetScanState(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<BluetoothControlInfo>(NotConnectedError);
            if (Device.BluetoothScanRunning)
            {
                var next = Device.BluetoothNearby.FirstOrDefault(x => !Device.BluetoothDiscovered.ContainsKey(x.Key));
                if (next.Key == null)
                    Device.BluetoothScanRunning = false;
                else
                    Device.BluetoothDiscovered[next.Key] = next.Value;
            }
            return Result.Ok<BluetoothControlInfo>(new BluetoothControlInfoScanState(Device.BluetoothScanRunning));
        }

        public async Task<Result<BluetoothControlInfo>> GetDiscoveredList(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<BluetoothControlInfo>(NotConnectedError);
            return Result.Ok<BluetoothControlInfo>(new BluetoothControlInfoDevList(new Dictionary<string, string>(Device.BluetoothDiscovered)));
        }

        public async Task<Result<BluetoothControlInfo>> GetPairedList(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<BluetoothControlInfo>(NotConnectedError);
            return Result.Ok<BluetoothControlInfo>(new BluetoothControlInfoDevList(new Dictionary<string, string>(Device.BluetoothPaired)));
        }

        /// <summary>Pairs with a found device: one that asks for a PIN waits for it, any other is paired at once.</summary>
        public async Task<Result> StartPairing(string address, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            string key = Device.BluetoothDiscovered.Keys.FirstOrDefault(x => string.Equals(x, address, StringComparison.OrdinalIgnoreCase));
            if (key == null)
                return Result.Fail($"Device {address} was not found");
            Device.PairingAddress = key;
            if (Device.BluetoothPins.ContainsKey(key))
                Device.PairingState = BluetoothPairingState.Bluetoothpair_Pin;
            else
                PairWith(key);
            return Result.Ok();
        }

        public async Task<Result<BluetoothControlInfo>> GetPairingStatus(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<BluetoothControlInfo>(NotConnectedError);
            return Result.Ok<BluetoothControlInfo>(new BluetoothControlInfoPairingState(Device.PairingState));
        }

        /// <summary>A right PIN pairs the device; a wrong one leaves it asking for the PIN.</summary>
        public async Task<Result> EnterPin(string pin, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            if (Device.PairingState != BluetoothPairingState.Bluetoothpair_Pin)
                return Result.Fail("No device is waiting for a PIN");
            if (Device.BluetoothPins[Device.PairingAddress] == pin)
                PairWith(Device.PairingAddress);
            return Result.Ok();
        }

        private void PairWith(string address)
        {
            Device.BluetoothPaired[address] = Device.BluetoothDiscovered[address];
            Device.PairingState = BluetoothPairingState.Bluetoothpair_Paired;
        }

        public async Task<Result> ClearAllPairedList(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            Device.BluetoothPaired.Clear();
            return Result.Ok();
        }

        public async Task<Result> ClearPairedByAddress(string address, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            string key = Device.BluetoothPaired.Keys.FirstOrDefault(x => string.Equals(x, address, StringComparison.OrdinalIgnoreCase));
            if (key == null)
                return Result.Fail($"Device {address} is not paired");
            Device.BluetoothPaired.Remove(key);
            return Result.Ok();
        }

        /// <summary>Low Energy devices in range, each as three values: address bytes, signal strength, name (keyed by their place).</summary>
        public async Task<Result<List<ResponseValue>>> DiscoverBleDevices(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<List<ResponseValue>>(NotConnectedError);
            var values = new List<ResponseValue>();
            foreach (SimulatedBleDevice device in Device.BleDevices)
            {
                values.Add(new ResponseValue(values.Count, device.Address));
                values.Add(new ResponseValue(values.Count, device.SignalStrength));
                values.Add(new ResponseValue(values.Count, device.Name));
            }
            return Result.Ok(values);
        }

        public async Task<Result<List<ResponseValue>>> GetBleServices(byte[] address, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<List<ResponseValue>>(NotConnectedError);
            SimulatedBleDevice device = Device.BleDevices.FirstOrDefault(x => x.Address.SequenceEqual(address));
            if (device == null)
                return Result.Fail<List<ResponseValue>>("Device is out of range");
            var values = new List<ResponseValue>();
            foreach (SimulatedBleService service in device.Services)
            {
                values.Add(new ResponseValue(BleDataType.PrimaryService, service.Uuid));
                foreach (var characteristic in service.Characteristics)
                {
                    values.Add(new ResponseValue(BleDataType.Characteristic, characteristic.Key));
                    values.Add(new ResponseValue(BleDataType.Property, characteristic.Value));
                }
            }
            return Result.Ok(values);
        }
    }
}

// Stand-in for UI.Core's Bluetooth side of the device link (CommandExecutor implements it).
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Communication;

namespace UI.Core.Interfaces
{
    public interface IBluetoothDiscoverable
    {
        Task<Result> EnableDiscoverable(CancellationToken cancellationToken);

        Task<Result> StartScan(CancellationToken cancellationToken);

        Task<Result> StopScan(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetScanState(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetDiscoveredList(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetPairedList(CancellationToken cancellationToken);

        Task<Result> StartPairing(string address, CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetPairingStatus(CancellationToken cancellationToken);

        Task<Result> EnterPin(string pin, CancellationToken cancellationToken);

        Task<Result> ClearAllPairedList(CancellationToken cancellationToken);

        Task<Result> ClearPairedByAddress(string address, CancellationToken cancellationToken);

        /// <summary>Low Energy devices in range as triples: address bytes, signal strength, name.</summary>
        Task<Result<List<ResponseValue>>> DiscoverBleDevices(CancellationToken cancellationToken);

        /// <summary>Services of a Low Energy device, each followed by its characteristics, each followed by its property.</summary>
        Task<Result<List<ResponseValue>>> GetBleServices(byte[] address, CancellationToken cancellationToken);
    }
}

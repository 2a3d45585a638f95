// Stand-in for UI.Core's device link: statuses, GSM counters, memory card, outputs, CAN program numbers and server check, answered from the SimulatedDevice.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Conventions;
using UI.Core.Device.Simulation;

namespace UI.Core
{
    public partial class CommandExecutor
    {
        /// <summary>Answer of every command while no session is open on the device.</summary>
        private const string NotConnectedError = "Device is not connected";

        public async Task<Result<List<ResponseValue>>> OnGetInternalStatus(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<List<ResponseValue>>(NotConnectedError);
            return Result.Ok(Device.ReadStatuses().Select(x => new ResponseValue(x.Key, x.Value)).ToList());
        }

        /// <summary>The stand-in keeps no group per status, so every group gets the whole status set.</summary>
        public Task<Result<List<ResponseValue>>> OnGetExtendedStatusGroup(ExtendedStatusDataGroups groups, CancellationToken cancellationToken)
        {
            return OnGetInternalStatus(cancellationToken);
        }

        public async Task<Result<List<ResponseValue>>> OnGetIoStatus(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<List<ResponseValue>>(NotConnectedError);
            return Result.Ok(Device.IoValues.Select(x => new ResponseValue(x.Key, x.Value)).ToList());
        }

        public async Task<Result> OnFormatMicroSd(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            if (!Device.MemoryCardPresent)
                return Result.Fail("No memory card in the device");
            Device.DumpFiles.Clear();
            return Result.Ok();
        }

        public Task<Result> OnResetSentData(CancellationToken cancellationToken) => ResetCounter(SimulatedDevice.SentDataCounterId);

        public Task<Result> OnResetReceivedData(CancellationToken cancellationToken) => ResetCounter(SimulatedDevice.SentDataCounterId + 1);

        public Task<Result> OnResetSentSms(CancellationToken cancellationToken) => ResetCounter(SimulatedDevice.SentDataCounterId + 2);

        public Task<Result> OnResetReceivedSms(CancellationToken cancellationToken) => ResetCounter(SimulatedDevice.SentDataCounterId + 3);

        private async Task<Result> ResetCounter(uint statusId)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            Device.ResetCounter(statusId);
            return Result.Ok();
        }

        public Task<Result> ToggleOnDout(int id, CancellationToken cancellationToken) => SetDout(id, true);

        public Task<Result> ToggleOffDout(int id, CancellationToken cancellationToken) => SetDout(id, false);

        private async Task<Result> SetDout(int id, bool on)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            if (id < 0 || id >= Device.Douts.Count)
                return Result.Fail($"The device has no output {id + 1}");
            Device.Douts[id] = on;
            return Result.Ok();
        }

        public async Task<Result<List<ushort>>> OnGetLvCanProgramNumbers(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<List<ushort>>(NotConnectedError);
            return Result.Ok(Device.LvCanProgramNumbers.ToList());
        }

        public async Task<Result> OnCheckTsmConnection(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            return Device.ServerReachable ? Result.Ok() : Result.Fail("The device could not reach the server");
        }
    }
}

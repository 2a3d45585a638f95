// Stand-in for UI.Core's device link: locks, bus sensor ids and iButton logins, answered from the SimulatedDevice.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using UI.Core.Communication.Models;
using UI.Core.Device.Simulation;
using UI.Core.Helpers.Enums;

namespace UI.Core
{
    public partial class CommandExecutor
    {
        /// <summary>Sends a lock command to the lock whose number the panel holds; status and battery come back into the panel.</summary>
        public async Task<Result> ExecuteLockCommand(TstLock tstLock, AdvancedCommand.CommandId commandId, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            if (string.IsNullOrEmpty(tstLock.LockId) || !Device.Locks.TryGetValue(tstLock.LockId, out SimulatedLock deviceLock))
                return Result.Fail($"Lock {tstLock.LockId} does not answer");
            if (commandId == AdvancedCommand.CommandId.Lock1Connect)
            {
                deviceLock.Connected = true;
                return Result.Ok();
            }
            if (!deviceLock.Connected)
                return Result.Fail($"Lock {tstLock.LockId} is not connected");
            switch (commandId)
            {
                case AdvancedCommand.CommandId.Lock1Unlock:
                    deviceLock.Status = TstStatus.Unlocked;
                    break;
                case AdvancedCommand.CommandId.Lock1SetPassword:
                    if (tstLock.PasswordModel.CurrentPassword != deviceLock.Password)
                        return Result.Fail("Wrong lock password");
                    deviceLock.Password = tstLock.PasswordModel.NewPassword;
                    break;
            }
            tstLock.LockStatus = deviceLock.Status;
            tstLock.BatteryStatus = deviceLock.BatteryLevel;
            return Result.Ok();
        }

        /// <summary>Ids of the sensors of a type on the bus, 8 bytes each, most significant byte first.</summary>
        public async Task<Result<byte[]>> GetSenorsIds(SensorType sensorType, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<byte[]>(NotConnectedError);
            var ids = Device.SensorIds.TryGetValue(sensorType, out List<ulong> list) ? list : new List<ulong>();
            return Result.Ok(ids.SelectMany(id => Enumerable.Range(0, 8).Select(i => (byte)(id >> (56 - 8 * i)))).ToArray());
        }

        public async Task<Result<List<ulong>>> GetLoginIds(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<List<ulong>>(NotConnectedError);
            return Result.Ok(Device.LoginIds.ToList());
        }
    }
}

namespace NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Results
{
    /// <summary>
    /// The status and battery level I/O ids of one lock slot, with the values last read for them.
    /// </summary>
    public class LockInternalStatuses
    {
        public LockInternalStatuses(int lockNumber, int lockStatusId, int batteryLevelStatusId)
        {
            LockNumber = lockNumber;
            LockStatusId = lockStatusId;
            BatteryLevelStatusId = batteryLevelStatusId;
        }

        public int LockNumber { get; }
        public int LockStatusId { get; }
        public int BatteryLevelStatusId { get; }
        public int LockStatusValue { get; set; }
        public int BatteryLevelStatusValue { get; set; }
    }
}

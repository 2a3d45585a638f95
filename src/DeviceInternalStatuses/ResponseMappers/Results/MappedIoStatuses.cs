/*
 * Holds the result of mapping a device's IO status response, sorted into separate collections for
 * item, external, FMS, tachograph and LLS sensor statuses. The constructor starts every collection
 * empty, and the private setters mean callers fill the existing collections rather than replace
 * them.
 */
using System.Collections.Generic;

namespace NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Results
{
    public class MappedIoStatuses
    {
        public ICollection<InternalStatus> IoItemStatuses { get; private set; }
        public ICollection<InternalStatus> IoExternalStatuses { get; private set; }
        public ICollection<InternalStatus> FmsIoStatuses { get; private set; }
        public ICollection<InternalStatus> TachographIoStatuses { get; private set; }
        public ICollection<LlsSensor> LlsSensorsStatuses { get; private set; }

        /// <summary>
        /// A fixed table of five lock entries indexed 0 to 4. Within each entry the two values are
        /// 10 apart, and each entry sits 30 above the previous one.
        /// </summary>
        public readonly IReadOnlyCollection<LockInternalStatuses> Tst100LockStatuses = new List<LockInternalStatuses>
        {
            new LockInternalStatuses(0, 52640, 52650),
            new LockInternalStatuses(1, 52670, 52680),
            new LockInternalStatuses(2, 52700, 52710),
            new LockInternalStatuses(3, 52730, 52740),
            new LockInternalStatuses(4, 52760, 52770),
        };

        public MappedIoStatuses()
        {
            IoItemStatuses = new List<InternalStatus>();
            IoExternalStatuses = new List<InternalStatus>();
            FmsIoStatuses = new List<InternalStatus>();
            TachographIoStatuses = new List<InternalStatus>();
            LlsSensorsStatuses = new List<LlsSensor>();
        }
    }
}

/*
 * Classifies a device as Can, Obd or None from its internal statuses. When presence flags are
 * supported, it reads two flag entries; otherwise it checks whether the CAN-named and OBD-named
 * entries hold non-null, non-zero values.
 */
using System.Collections.Generic;

namespace NORBETRA.Configurator.DeviceInternalStatuses
{
    public class IoStatusesTypeValidator : IIoStatusesTypeValidator
    {
        public IoStatusesType Validate(Dictionary<uint, InternalStatus> internalStatuses, bool lvCanObdPresenceSupported)
        {
            // These four entries are read before the branch, so they must exist even when presence
            // flags are used, because the indexer throws KeyNotFoundException for a missing key.
            var canProgramNumberValue = internalStatuses[552u].Value;
            var canSoftwareVersionValue = internalStatuses[553u].Value;

            var obdVinValue = internalStatuses[550u].Value;
            var obdProtocolValue = internalStatuses[551u].Value;

            if (lvCanObdPresenceSupported)
            {
                var canPresenceValue = internalStatuses[790u].Value;
                var obdPresenceValue = internalStatuses[789u].Value;

                // Equals also compares the boxed type, so only a byte 1 counts, and CAN wins when
                // both flags are set.
                if (canPresenceValue != null && canPresenceValue.Equals((byte) 1))
                {
                    return IoStatusesType.Can;
                }

                if (obdPresenceValue != null && obdPresenceValue.Equals((byte) 1))
                {
                    return IoStatusesType.Obd;
                }

                return IoStatusesType.None;
            }
            
            // Both CAN values must be non-null and non-zero. For example, program number 12 with
            // software version 0u fails here and falls through to the OBD test.
            if (!(canProgramNumberValue == null || canSoftwareVersionValue == null || canSoftwareVersionValue.Equals(0u)
                  || canProgramNumberValue.Equals((ushort) 0)))
            {
                return IoStatusesType.Can;
            }

            // OBD requires a non-empty VIN string and a non-zero protocol value.
            if (!(obdVinValue == null || obdProtocolValue == null || obdProtocolValue.Equals((byte) 0)
                  || obdVinValue.Equals(string.Empty)))
            {
                return IoStatusesType.Obd;
            }

            return IoStatusesType.None;
        }
    }
}

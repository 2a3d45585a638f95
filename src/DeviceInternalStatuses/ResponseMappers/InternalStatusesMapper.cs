/*
 * Builds the table of device statuses for one status reply. It copies a static key-to-status
 * template, relabels one entry for the TAT family, then fills each template entry found in the
 * reply with its converted value and makes it visible. The current device comes from a resource
 * locator, and when it can't be found the mapper acts as it does for any non-TAT device. Reply
 * keys absent from the template are dropped, so a new status needs a new template entry. The
 * returned dictionary holds every template key, replied to or not.
 */
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Interfaces;
using SerialPortWrapper;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using UI.Core;
using UI.Core.Device;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication;
using static UI.Core.Communication.DeviceExceptionalFeatures;

namespace NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers
{
    public class InternalStatusesMapper : IInternalStatusesMapper
    {
        /// <summary>
        /// Template key of the firmware_version entry, which is relabelled for the TAT family.
        /// </summary>
        private const uint tatModemFirmwareVersion = 0x302;
        /// <summary>
        /// Template key of the sd_card_state entry, which is left unfilled when
        /// hardwareInfoContainsH3 is true.
        /// </summary>
        private const uint sdCardState = 0x309;

        /// <summary>
        /// Keys are the reply's value keys. A collection initializer calls Add, so a duplicate key
        /// here throws when the type is first initialized. Names are not unique across keys:
        /// status.gps and the other constellations appear once for visible and once for in-use
        /// satellites, so only the key identifies an entry. Two Internal-group entries are built
        /// with an initial value, a ushort zero and a ulong zero.
        /// </summary>
        private static readonly Dictionary<uint, InternalStatus> InternalStatuses = new Dictionary<uint, InternalStatus>
        {
            {0x300, new InternalStatus("status.device_name", InternalStatusGroup.DeviceInfo) },
            {0x301, new InternalStatus("status.device_imei", InternalStatusGroup.DeviceInfo) },
            {0x302, new InternalStatus("status.firmware_version", InternalStatusGroup.DeviceInfo) },
            {0x303, new InternalStatus("status.rtc_time", InternalStatusGroup.DeviceInfo) },
            {0x304, new InternalStatus("status.device_uptime", InternalStatusGroup.DeviceInfo) },
            {0x305, new InternalStatus("status.power_voltage", InternalStatusGroup.DeviceInfo) },
            {0x306, new InternalStatus("status.battery_voltage", InternalStatusGroup.DeviceInfo) },
            {0x307, new InternalStatus("status.battery_charge_level", InternalStatusGroup.DeviceInfo) },
            {0x308, new InternalStatus("status.battery_charge_status", InternalStatusGroup.DeviceInfo) },
            {0x309, new InternalStatus("status.sd_card_state", InternalStatusGroup.DeviceInfo) },
            {0x30A, new InternalStatus("status.free_space", InternalStatusGroup.DeviceInfo) },
            {0x30B, new InternalStatus("status.total_space", InternalStatusGroup.DeviceInfo) },

            {0x100, new InternalStatus("status.fix_status", InternalStatusGroup.GnssStatus) },
            {0x101, new InternalStatus("status.module_status", InternalStatusGroup.GnssStatus) },
            {0x102, new InternalStatus("status.fix_time", InternalStatusGroup.GnssStatus) },
            {0x103, new InternalStatus("status.gga_satelites", InternalStatusGroup.SatellitesVisible) },
            {0x104, new InternalStatus("status.gps", InternalStatusGroup.SatellitesVisible) },
            {0x113, new InternalStatus("status.gps", InternalStatusGroup.SatellitesInUse) },
            {0x105, new InternalStatus("status.galileo", InternalStatusGroup.SatellitesVisible) },
            {0x114, new InternalStatus("status.galileo", InternalStatusGroup.SatellitesInUse) },
            {0x106, new InternalStatus("status.glonass", InternalStatusGroup.SatellitesVisible) },
            {0x115, new InternalStatus("status.glonass", InternalStatusGroup.SatellitesInUse) },
            {0x107, new InternalStatus("status.beidou", InternalStatusGroup.SatellitesVisible) },
            {0x116, new InternalStatus("status.beidou", InternalStatusGroup.SatellitesInUse) },
            {0x117, new InternalStatus("status.irnss", InternalStatusGroup.SatellitesVisible) },
            {0x118, new InternalStatus("status.irnss", InternalStatusGroup.SatellitesInUse) },
            {0x108, new InternalStatus("status.total_satellites", InternalStatusGroup.SatellitesVisible) },
            {0x109, new InternalStatus("status.latitude", InternalStatusGroup.Location) },
            {0x10A, new InternalStatus("status.longitude", InternalStatusGroup.Location) },
            {0x10B, new InternalStatus("status.altitude", InternalStatusGroup.Location) },
            {0x10C, new InternalStatus("status.speed", InternalStatusGroup.Location) },
            {0x10D, new InternalStatus("status.angle", InternalStatusGroup.Location) },
            {0x10E, new InternalStatus("status.hdop", InternalStatusGroup.Location) },
            {0x10F, new InternalStatus("status.pdop", InternalStatusGroup.Location) },
            {0x110, new InternalStatus("status.gnss_packets", InternalStatusGroup.GnssStatus) },
            {0x111, new InternalStatus("status.satellites_in_use", InternalStatusGroup.SatellitesInUse) },

            {0x200, new InternalStatus("status.modem_status", InternalStatusGroup.GsmStatus) },
            {0x201, new InternalStatus("status.sim_state", InternalStatusGroup.GsmStatus) },
            {0x202, new InternalStatus("status.actual_operator_code", InternalStatusGroup.GsmStatus) },
            {0x203, new InternalStatus("status.signal_level", InternalStatusGroup.GsmStatus) },
            {0x204, new InternalStatus("status.gprs_status", InternalStatusGroup.GsmStatus) },

            {0x21D, new InternalStatus("status.sent_records_count", InternalStatusGroup.Records) },
            {0x21E, new InternalStatus("status.last_record_send", InternalStatusGroup.Records) },
            {0x21F, new InternalStatus("status.last_server_response_time", InternalStatusGroup.Records) },
            {0x220, new InternalStatus("status.sent_data", InternalStatusGroup.GprsTraffic) },
            {0x221, new InternalStatus("status.received_data", InternalStatusGroup.GprsTraffic) },
            {0x222, new InternalStatus("status.sent_sms", InternalStatusGroup.SmsCount) },
            {0x223, new InternalStatus("status.received_sms", InternalStatusGroup.SmsCount) },
            
            {0x226, new InternalStatus("status.ond_vin", InternalStatusGroup.ObdLvcanInfo) },
            {0x227, new InternalStatus("status.obd_protocol", InternalStatusGroup.ObdLvcanInfo) },
            {0x311, new InternalStatus("status.obd_ic_version", InternalStatusGroup.ObdLvcanInfo) },
            {0x228, new InternalStatus("status.program_number", InternalStatusGroup.ObdLvcanInfo) },
            {0x229, new InternalStatus("status.sw_version", InternalStatusGroup.ObdLvcanInfo) },

            {0x30C, new InternalStatus("status.fw_spec_id", InternalStatusGroup.DeviceInfo) },
            {0x30D, new InternalStatus("status.status_protocol_version", (ushort)0, InternalStatusGroup.Internal) },
            {0x30E, new InternalStatus("status.rs232_485", InternalStatusGroup.Maintanence) },
            {0x313, new InternalStatus("status.lvcan_adapter_name",InternalStatusGroup.ObdLvcanInfo) },
            {0x314, new InternalStatus("status.lvcan_adapter_id",InternalStatusGroup.ObdLvcanInfo) },
            {0x315, new InternalStatus("status.obd_presence",InternalStatusGroup.ObdLvcanInfo) },
            {0x316, new InternalStatus("status.lvcan_presence",InternalStatusGroup.ObdLvcanInfo) },
            {0x30F, new InternalStatus("status.dout", InternalStatusGroup.Maintanence) },
            {0x317, new InternalStatus("status.dynamic_dout", InternalStatusGroup.Maintanence) },
            {0x0310, new InternalStatus("status.status_features", 0UL, InternalStatusGroup.Internal) }
        };

        /// <summary>
        /// hardwareInfoContainsH3 only suppresses the SD card entry; everything else depends on the
        /// reply and on the current device family.
        /// </summary>
        public Dictionary<uint, InternalStatus> Map(IEnumerable<ResponseValue> response, bool hardwareInfoContainsH3)
        {
            CurrentDevice currentDevice;

            try
            {
                // Any exception from the lookup is swallowed and leaves currentDevice null. This
                // skips the TAT relabel below instead of failing the whole mapping.
                currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice", false);
            }
            catch
            {
                currentDevice = null;
            }

            // The clone is taken before the relabelling, so that it and setting values below leave
            // the shared defaults untouched.
            Dictionary<uint, InternalStatus> respondedStatuses = InternalStatuses.ToDictionary(pair => pair.Key, pair => pair.Value.Clone());

            // The relabel has to run before the loop, so that a reply value for key 0x302 lands on
            // the new entry and not on the replaced clone.
            if ((currentDevice != null) && (currentDevice.DeviceFeatures.GetFamily() == DeviceFamily.TAT))
            {
                // Only this reply's entry is relabelled, so other families keep the firmware label.
                respondedStatuses[tatModemFirmwareVersion] = new InternalStatus("status.modem_firmware_version", InternalStatusGroup.DeviceInfo);
            }

            // If the reply repeats a key, the later value overwrites the earlier one on the same
            // entry.
            foreach (ResponseValue value in response)
            {
                // The key is cast to uint to match the template's key type.
                uint key = (uint)value.Key;

                if (!respondedStatuses.ContainsKey(key))
                    continue;

                // With H3 hardware the SD card entry keeps its template state, so it gets no value
                // and is not made visible.
                if (key.Equals(sdCardState) && hardwareInfoContainsH3)
                    continue;

                InternalStatus internalStatus = respondedStatuses[key];
                // Only this line and the next change an entry. Entries whose key never appears in
                // the reply keep whatever value and visibility the clone carried.
                internalStatus.Value = ((StatusData)value.Value).ConvertedValue;
                internalStatus.Visibility = Visibility.Visible;
            }
            return respondedStatuses;
        }
    }
}

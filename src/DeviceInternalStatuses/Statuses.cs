using Newtonsoft.Json;
using System.Collections.Generic;

namespace NORBETRA.Configurator.DeviceInternalStatuses
{
    /// <summary>
    /// Root object for the export. The JsonProperty names become the section titles, so renaming
    /// them changes the headings in exported files.
    /// </summary>
    public class Statuses
    {
        [JsonProperty(PropertyName = "Device info")]
        public Dictionary<string, object> DeviceInfo { get; set; }

        [JsonProperty(PropertyName = "GNSS Info")]
        public List<Dictionary<string, Dictionary<string, object>>> GnssInfo { get; set; }

        /// <summary>
        /// Each socket maps to an ordered list of pairs rather than a dictionary, which keeps the
        /// field order and allows repeated keys.
        /// </summary>
        [JsonProperty(PropertyName = "GSM Info")]
        public List<Dictionary<string, List<KeyValuePair<string, object>>>> GsmInfo { get; set; }

        [JsonProperty(PropertyName = "I/O Info")]
        public Dictionary<string, object> IoInfo { get; set; }

        [JsonProperty(PropertyName = "External I/O Info")]
        public Dictionary<string, object> ExternalIoInfo { get; set; }
    }
}

using System.Collections.Generic;

namespace NORBETRA.Portation
{
    /// <summary>
    /// A saved settings file: the configuration it was saved from and its parameter values.
    /// </summary>
    public class ConfigurationPortation
    {
        public string HwVersion { get; set; }
        public string Version { get; set; }
        public int SpecId { get; set; } = 1;
        public List<ConfigurationPortationItem> ConfigurationPortationItems { get; set; } = new List<ConfigurationPortationItem>();
    }
}

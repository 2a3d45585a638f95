// Stand-in for the configuration engine's catalogue entries: one known spec, as the wizard lists it.
using System;

namespace Configuration.Generator
{
    public class ExistingConfigurationVersion
    {
        /// <summary>
        /// Made from hardware version, software version and spec id, so it stays the same across reloads.
        /// </summary>
        public Guid Identity { get; set; }
        public HardwareVersion HardwareVersion { get; set; }
        public string SoftwareVersion { get; set; }
        public string FmType { get; set; }
        public string Title { get; set; }
        public string WikiUrl { get; set; }

        /// <summary>
        /// Null for a base spec (spec id 1 or lower).
        /// </summary>
        public ConfigurationKey Key { get; set; }

        public bool IsConnected { get; set; }
    }

    /// <summary>
    /// Hardware version of a spec or a device. Header is the text a configuration file carries.
    /// </summary>
    public class HardwareVersion
    {
        public HardwareVersion(string version)
        {
            Version = version;
            Header = version;
        }

        public string Version { get; }
        public string Header { get; }
    }

    /// <summary>
    /// Names a keyed spec variant; equal when name and spec id are.
    /// </summary>
    public sealed record ConfigurationKey(string Name, int SpecId);
}

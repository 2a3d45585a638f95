// Stand-in for UI.Core's device description types: the info a device gives about itself and what follows from it.
using System.Collections.Generic;
using System.Linq;
using UI.Core.Conventions;
using static UI.Core.Communication.DeviceExceptionalFeatures;

namespace UI.Core.Device
{
    /// <summary>What a device answers to the device-info request.</summary>
    public class DeviceInfo
    {
        /// <summary>False when the port answered but gave no usable info.</summary>
        public bool InfoAvailable { get; set; }

        public string ConfigurationVersion { get; set; }

        public string HwVersion { get; set; }

        public string FirmwareVersion { get; set; }

        public int SpecId { get; set; }

        public string Imei { get; set; }

        public string FmType { get; set; }

        public string DeviceName { get; set; }

        public bool KeywordSupported { get; set; }

        public FwHwFeatures FwHwFeatures { get; set; }

        public HardwareInfo HardwareInfo { get; set; }

        public DeviceFeatures DeviceFeatures { get; set; }

        /// <summary>Status of SIM 1 as the device codes it (a SimStatus value).</summary>
        public int Sim1Status { get; set; }

        public int Sim2Status { get; set; }

        /// <summary>The SIM in use, 1 or 2.</summary>
        public int ActiveSim { get; set; }

        public bool ActiveSimLockEnabled { get; set; }

        public int ActiveSimRetryLeft { get; set; }
    }

    /// <summary>Hardware options of a device (e.g. "H3").</summary>
    public class HardwareInfo
    {
        public HardwareInfo(IEnumerable<string> hardwareOptionValues)
        {
            HardwareOptionValues = hardwareOptionValues.ToList();
        }

        public List<string> HardwareOptionValues { get; }
    }

    /// <summary>The hardware/firmware features a device reports.</summary>
    public class FwHwFeatures
    {
        private readonly HashSet<HwFeatures> _features;

        public FwHwFeatures(IEnumerable<HwFeatures> features)
        {
            _features = new HashSet<HwFeatures>(features);
        }

        public bool HasFeature(HwFeatures feature) => _features.Contains(feature);
    }

    /// <summary>Family traits of a device that the program treats apart.</summary>
    public class DeviceFeatures
    {
        private readonly DeviceFamily _family;
        private readonly bool _statuses;

        public DeviceFeatures(DeviceFamily family, bool statuses)
        {
            _family = family;
            _statuses = statuses;
        }

        public DeviceFamily GetFamily() => _family;

        /// <summary>Whether the device answers status requests.</summary>
        public bool Statuses() => _statuses;
    }
}

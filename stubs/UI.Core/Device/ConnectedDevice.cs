// Stand-in for UI.Core's entry of the wizard's device list: a device found on a port with the spec that fits it.
using System;
using Configuration.Generator;
using SerialPortWrapper;

namespace UI.Core.Device
{
    public class ConnectedDevice
    {
        /// <summary>Spec id of a device running the base configuration.</summary>
        public const int BaseSpecId = 1;

        private ConnectedDevice(string port, ConnectionType connectionType)
        {
            Port = port;
            ConnectionType = connectionType;
        }

        public static ConnectedDevice Create(string port, ConnectionType connectionType, DeviceInfo info, ExistingConfigurationVersion configuration)
        {
            var device = new ConnectedDevice(port, connectionType);
            device.UpdateDeviceInfo(info);
            device.UpdateConfiguration(configuration);
            return device;
        }

        public string Port { get; }

        public ConnectionType ConnectionType { get; }

        public DeviceInfo Info { get; private set; }

        public int SpecId { get; private set; }

        public string ConfigurationVersion => Info.ConfigurationVersion;

        public HardwareVersion HardwareVersion => new HardwareVersion(Info.HwVersion);

        public FwHwFeatures FwHwFeatures => Info.FwHwFeatures;

        public HardwareInfo HardwareInfo => Info.HardwareInfo;

        /// <summary>The spec that fits the device; null when none is supported.</summary>
        public ExistingConfigurationVersion Configuration { get; private set; }

        public bool Supported => Configuration != null;

        public Guid ConfigurationIdentity => Configuration?.Identity ?? Guid.Empty;

        public string SupportedVersion => Configuration?.SoftwareVersion;

        public ConfigurationKey Key => Configuration?.Key;

        public string FmType => Configuration?.FmType ?? Info.FmType;

        public void UpdateDeviceInfo(DeviceInfo info)
        {
            Info = info;
            SpecId = info.SpecId;
        }

        public void UpdateConfiguration(ExistingConfigurationVersion configuration)
        {
            Configuration = configuration;
        }

        /// <summary>The device's spec id went back to the base one (it is read again on the next connect).</summary>
        public void ResetSpecId()
        {
            SpecId = BaseSpecId;
        }
    }
}

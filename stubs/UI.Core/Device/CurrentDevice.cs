// Stand-in for UI.Core's current device: the device (or offline configuration) the program works on now.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Configuration.Generator;
using SerialPortWrapper;
using UI.Core.Conventions;
using UI.Core.EventMessenger;
using UI.Core.Helpers.Enums;

namespace UI.Core.Device
{
    public class CurrentDevice : INotifyPropertyChanged
    {
        private static readonly FwHwFeatures NoFeatures = new FwHwFeatures(Array.Empty<HwFeatures>());
        private static readonly HardwareInfo NoHardwareOptions = new HardwareInfo(Array.Empty<string>());
        private static readonly DeviceFeatures NoDeviceFeatures = new DeviceFeatures(default, false);

        public event PropertyChangedEventHandler PropertyChanged;

        private ConfigurationType _configurationType = ConfigurationType.NotSet;
        private bool _connected;
        private bool _areParametersLoaded;
        private IccidBindStatus _iccidBindStatus;
        private StatusProtocolFeatures _statusProtocolFeatures;

        public ConfigurationType ConfigurationType
        {
            get => _configurationType;
            set => Set(ref _configurationType, value);
        }

        public bool Initialized { get; set; }

        public bool Connected
        {
            get => _connected;
            set => Set(ref _connected, value);
        }

        public bool Authorized { get; set; }

        public bool AreParametersLoaded
        {
            get => _areParametersLoaded;
            set => Set(ref _areParametersLoaded, value);
        }

        public string Port { get; private set; }

        public ConnectionType ConnectionType { get; set; }

        public string Keyword { get; set; }

        public string Imei { get; private set; }

        public string FmType { get; private set; }

        public string DeviceName { get; private set; }

        /// <summary>Firmware version of the device, as read at connection time.</summary>
        public string BlueFirmwareVersion { get; private set; }

        public bool Supported { get; private set; }

        public bool KeywordSupported { get; private set; }

        public FwHwFeatures FwHwFeatures { get; private set; } = NoFeatures;

        public HardwareInfo HardwareInfo { get; private set; } = NoHardwareOptions;

        public DeviceFeatures DeviceFeatures { get; private set; } = NoDeviceFeatures;

        public StatusProtocolFeatures StatusProtocolFeatures
        {
            get => _statusProtocolFeatures;
            set => Set(ref _statusProtocolFeatures, value);
        }

        public Version ProtocolVersion { get; set; }

        public bool WorksFromBatteryOnly { get; set; }

        public bool StatusesReceived { get; set; }

        public IccidBindStatus IccidBindStatus
        {
            get => _iccidBindStatus;
            set => Set(ref _iccidBindStatus, value);
        }

        /// <summary>Takes over the device picked in the wizard.</summary>
        public void InitializeOnline(ConnectedDevice device)
        {
            DeviceInfo info = device.Info;
            Port = device.Port;
            ConnectionType = device.ConnectionType;
            Imei = info.Imei;
            FmType = device.FmType;
            DeviceName = info.DeviceName;
            BlueFirmwareVersion = info.FirmwareVersion;
            Supported = device.Supported;
            KeywordSupported = info.KeywordSupported;
            FwHwFeatures = info.FwHwFeatures;
            HardwareInfo = info.HardwareInfo;
            DeviceFeatures = info.DeviceFeatures;
            Keyword = null;
            Authorized = false;
            StatusesReceived = false;
            Initialized = true;
        }

        /// <summary>Works on a configuration from the catalogue with no device behind it.</summary>
        public void InitializeOffline(ExistingConfigurationVersion configuration)
        {
            Port = null;
            Imei = null;
            DeviceName = null;
            BlueFirmwareVersion = null;
            FmType = configuration.FmType;
            FwHwFeatures = NoFeatures;
            HardwareInfo = NoHardwareOptions;
            DeviceFeatures = NoDeviceFeatures;
            Supported = true;
            KeywordSupported = false;
            Keyword = null;
            Connected = false;
            Authorized = false;
            Initialized = true;
        }

        /// <summary>Protocol version from the status the device reports: major and minor byte, or the minor byte alone (0.x).</summary>
        public void UpdateProtocolVersion(byte[] version)
        {
            ProtocolVersion = version.Length > 1 ? new Version(version[0], version[1]) : new Version(0, version[0]);
        }

        public void SetConfigurationTypeOnline() => SetConfigurationType(ConfigurationType.Online);

        public void SetConfigurationTypeOffline() => SetConfigurationType(ConfigurationType.Offline);

        /// <summary>Raises no change when the type stays: the wizard's disconnect, run on NotSet, sets NotSet again.</summary>
        public void SetConfigurationTypeNotSet() => ConfigurationType = ConfigurationType.NotSet;

        /// <summary>Raises the change even when the type stays: the wizard reopens the configuration so after a reconnect.</summary>
        private void SetConfigurationType(ConfigurationType type)
        {
            _configurationType = type;
            Raise(nameof(ConfigurationType));
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            Raise(propertyName);
        }

        /// <summary>Changes reach their handlers on the UI thread, as the messenger's messages do: the menu they rebuild is bound.</summary>
        private void Raise(string propertyName) =>
            Messenger.Instance.OnUiThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
    }
}

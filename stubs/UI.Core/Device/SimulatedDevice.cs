// Stand-in for the device itself: the in-memory device state the CommandExecutor stand-in answers from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SerialPortWrapper;
using UI.Core.Conventions;
using UI.Core.Helpers.Enums;
using static UI.Core.Communication.DeviceExceptionalFeatures;

namespace UI.Core.Device.Simulation
{
    /// <summary>
    /// The device the stand-ins talk to. A test fills <see cref="Default"/> (or sets a new one); the program fills it at
    /// start from the device description file named by the CONFIGURATOR_DEVICE environment variable (see <see cref="Load"/>).
    /// </summary>
    public partial class SimulatedDevice
    {
        public const string DescriptionVariable = "CONFIGURATOR_DEVICE";

        /// <summary>The device the stand-ins use.</summary>
        public static SimulatedDevice Default { get; set; } = FromSetting();

        /// <summary>Raised when any device is plugged in or pulled out: the port, its link kind and true for arrival.</summary>
        public static event Action<string, ConnectionType, bool> PortChanged;

        /// <summary>Port the device is plugged in on; null while it is not attached.</summary>
        public string Port { get; private set; }

        public ConnectionType ConnectionType { get; private set; }

        /// <summary>True while a configurator session is open on the port.</summary>
        public bool Connected { get; set; }

        public string HwVersion { get; set; } = string.Empty;

        public string FirmwareVersion { get; set; } = string.Empty;

        /// <summary>Version of the configuration the firmware holds (matched against the spec catalogue).</summary>
        public string ConfigurationVersion { get; set; } = string.Empty;

        public int SpecId { get; set; } = 1;

        public string Imei { get; set; } = string.Empty;

        public string FmType { get; set; } = string.Empty;

        public string DeviceName { get; set; } = string.Empty;

        public DeviceFamily Family { get; set; }

        /// <summary>Hardware options of the device (e.g. "H3").</summary>
        public List<string> HardwareOptions { get; } = new List<string>();

        /// <summary>Hardware/firmware features the device reports.</summary>
        public List<HwFeatures> Features { get; } = new List<HwFeatures>();

        /// <summary>Current parameter values by id.</summary>
        public Dictionary<int, string> Parameters { get; } = new Dictionary<int, string>();

        /// <summary>Factory values by parameter id; a reset to defaults restores them.</summary>
        public Dictionary<int, string> DefaultParameters { get; } = new Dictionary<int, string>();

        public bool KeywordSupported { get; set; }

        /// <summary>The keyword set on the device; null or empty when none.</summary>
        public string Keyword { get; set; }

        public const int KeywordRetries = 3;

        /// <summary>Wrong keywords left before the device locks.</summary>
        public int KeywordRetryLeft { get; set; } = KeywordRetries;

        /// <summary>True once the keyword retries are used up; only the unlock code opens it again.</summary>
        public bool Locked { get; set; }

        /// <summary>Code the device shows while locked; the user trades it for the unlock key.</summary>
        public string LockCode { get; set; } = string.Empty;

        /// <summary>The key that unlocks a locked device.</summary>
        public string UnlockKey { get; set; } = string.Empty;

        /// <summary>True while the open session has given the right keyword (or the device has none).</summary>
        public bool Authorized { get; set; }

        public IccidBindStatus IccidBindStatus { get; set; } = IccidBindStatus.NotInitialized;

        /// <summary>The activation code that binds or unlocks the device's ICCID binding.</summary>
        public string IccidActivationCode { get; set; } = string.Empty;

        /// <summary>Records kept in the device memory, oldest first.</summary>
        public List<byte[]> Records { get; } = new List<byte[]>();

        /// <summary>The firmware image last written to the device.</summary>
        public byte[] FirmwareImage { get; set; }

        public bool Secured => !string.IsNullOrEmpty(Keyword);

        public void Plug(string port, ConnectionType connectionType)
        {
            Port = port;
            ConnectionType = connectionType;
            PortChanged?.Invoke(port, connectionType, true);
        }

        public void Unplug()
        {
            string port = Port;
            if (port == null)
                return;
            Connected = false;
            Authorized = false;
            Port = null;
            PortChanged?.Invoke(port, ConnectionType, false);
        }

        /// <summary>Restarts the device: the open session ends.</summary>
        public void Reboot()
        {
            Connected = false;
            Authorized = false;
        }

        /// <summary>Writes a firmware image: the device restarts on it, so its port drops out and comes back.</summary>
        public void Flash(byte[] image, string version)
        {
            string port = Port;
            ConnectionType connectionType = ConnectionType;
            Unplug();
            FirmwareImage = image;
            FirmwareVersion = version;
            Plug(port, connectionType);
        }

        /// <summary>The device's answer to the device-info request.</summary>
        public DeviceInfo ReadInfo()
        {
            var info = new DeviceInfo
            {
                InfoAvailable = !string.IsNullOrEmpty(HwVersion),
                ConfigurationVersion = ConfigurationVersion,
                HwVersion = HwVersion,
                FirmwareVersion = FirmwareVersion,
                SpecId = SpecId,
                Imei = Imei,
                FmType = FmType,
                DeviceName = DeviceName,
                KeywordSupported = KeywordSupported,
                FwHwFeatures = new FwHwFeatures(Features),
                HardwareInfo = new HardwareInfo(HardwareOptions),
                DeviceFeatures = new DeviceFeatures(Family, Statuses.Count > 0)
            };
            FillSimInfo(info);
            return info;
        }

        /// <summary>Checks a keyword as the device does: a wrong one uses up a retry, the last retry locks the device.</summary>
        public bool EnterKeyword(string keyword)
        {
            if (Locked)
                return false;
            if (!Secured || string.Equals(Keyword, keyword, StringComparison.Ordinal))
            {
                KeywordRetryLeft = KeywordRetries;
                Authorized = true;
                return true;
            }
            KeywordRetryLeft--;
            if (KeywordRetryLeft <= 0)
            {
                KeywordRetryLeft = 0;
                Locked = true;
            }
            return false;
        }

        /// <summary>Reads a device description (XML, see <see cref="Load(XElement)"/>) from a file.</summary>
        public static SimulatedDevice Load(string path) => Load(XElement.Load(path));

        /// <summary>
        /// Builds a device from its description:
        /// &lt;Device Port="COM3" ConnectionType="Com" HwVersion=".." FirmwareVersion=".." ConfigurationVersion=".." SpecId="1"
        ///  Imei=".." FmType=".." DeviceName=".." Family=".." KeywordSupported="true" Keyword=".." LockCode=".." UnlockKey=".."
        ///  IccidBindStatus="NotInitialized" IccidActivationCode=".."&gt;
        ///  &lt;HardwareOption&gt;H3&lt;/HardwareOption&gt; &lt;Feature&gt;BleFwUpdate&lt;/Feature&gt;
        ///  &lt;Parameter Id="1000" Value=".." Default=".."/&gt; &lt;Record&gt;hex bytes&lt;/Record&gt; ...&lt;/Device&gt;
        /// The other areas read their elements in <see cref="LoadAreas"/>.
        /// </summary>
        public static SimulatedDevice Load(XElement root)
        {
            string Attr(string name, string fallback = "") => (string)root.Attribute(name) ?? fallback;

            var device = new SimulatedDevice
            {
                HwVersion = Attr("HwVersion"),
                FirmwareVersion = Attr("FirmwareVersion"),
                ConfigurationVersion = Attr("ConfigurationVersion"),
                SpecId = int.Parse(Attr("SpecId", "1")),
                Imei = Attr("Imei"),
                FmType = Attr("FmType"),
                DeviceName = Attr("DeviceName"),
                KeywordSupported = bool.Parse(Attr("KeywordSupported", "false")),
                Keyword = Attr("Keyword", null),
                LockCode = Attr("LockCode"),
                UnlockKey = Attr("UnlockKey"),
                IccidActivationCode = Attr("IccidActivationCode"),
            };
            if (root.Attribute("Family") != null)
                device.Family = Enum.Parse<DeviceFamily>(Attr("Family"));
            if (root.Attribute("IccidBindStatus") != null)
                device.IccidBindStatus = Enum.Parse<IccidBindStatus>(Attr("IccidBindStatus"));
            device.HardwareOptions.AddRange(root.Elements("HardwareOption").Select(x => x.Value));
            device.Features.AddRange(root.Elements("Feature").Select(x => Enum.Parse<HwFeatures>(x.Value)));
            foreach (XElement parameter in root.Elements("Parameter"))
            {
                int id = (int)parameter.Attribute("Id");
                string value = (string)parameter.Attribute("Value") ?? (string)parameter.Attribute("Default") ?? string.Empty;
                device.Parameters[id] = value;
                device.DefaultParameters[id] = (string)parameter.Attribute("Default") ?? value;
            }
            device.Records.AddRange(root.Elements("Record").Select(x => Convert.FromHexString(x.Value.Trim())));
            device.LoadAreas(root);
            if (root.Attribute("Port") != null)
                device.Plug(Attr("Port"), Enum.Parse<ConnectionType>(Attr("ConnectionType", nameof(ConnectionType.Com))));
            return device;
        }

        /// <summary>Lets the other areas' files read their part of a device description.</summary>
        partial void LoadAreas(XElement root);

        private static SimulatedDevice FromSetting()
        {
            string path = Environment.GetEnvironmentVariable(DescriptionVariable);
            return string.IsNullOrEmpty(path) || !File.Exists(path) ? new SimulatedDevice() : Load(path);
        }
    }
}

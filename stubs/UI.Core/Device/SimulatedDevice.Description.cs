// Stand-in for the device itself: reads the statuses, SIMs, files, Bluetooth, lock, sensor and capture parts of a device description.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using UI.Core.Communication.Models;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Device.Simulation
{
    public partial class SimulatedDevice
    {
        /// <summary>
        /// Root attributes ServerReachable="true" ActiveSim="0|1" SimUnlockCode=".."; child elements:
        /// &lt;Status Id="770" Type="string|int|uint|long|ulong|byte|double" Value=".." Bytes="hex"/&gt; and &lt;Io .../&gt; alike,
        /// &lt;Dout On="true"/&gt;, &lt;LvCanProgramNumber&gt;, &lt;DumpFile Name=".."&gt;hex&lt;/DumpFile&gt;, &lt;LogLine&gt;, &lt;AccSample X=".." Y=".." Z=".."/&gt;,
        /// &lt;Lock Id=".." Password=".." Status="Locked" Battery="80"/&gt;, &lt;Sensor Type="DallasTemperature" Id="hex"/&gt;, &lt;LoginId&gt;hex&lt;/LoginId&gt;,
        /// &lt;Sim Index="0|1" Status="PinNeed" Pin=".." PinEnabled="true"/&gt;, &lt;Certificate Path=".." Type="CaCertificate"&gt;hex&lt;/Certificate&gt;,
        /// &lt;BluetoothDevice Address=".." Name=".." Pin=".."/&gt;,
        /// &lt;BleDevice Address="hex" SignalStrength="-60" Name=".."&gt;&lt;Service Uuid="hex"&gt;&lt;Characteristic Uuid="hex" Property="18"/&gt;&lt;/Service&gt;&lt;/BleDevice&gt;.
        /// </summary>
        partial void LoadAreas(XElement root)
        {
            ServerReachable = (bool?)root.Attribute("ServerReachable") ?? false;
            ActiveSim = (int?)root.Attribute("ActiveSim") ?? 0;
            SimUnlockCode = (string)root.Attribute("SimUnlockCode") ?? string.Empty;
            foreach (XElement x in root.Elements("Status"))
                Statuses[(uint)x.Attribute("Id")] = ReadStatus(x);
            foreach (XElement x in root.Elements("Io"))
                IoValues[(uint)x.Attribute("Id")] = ReadStatus(x);
            Douts.AddRange(root.Elements("Dout").Select(x => (bool)x.Attribute("On")));
            LvCanProgramNumbers.AddRange(root.Elements("LvCanProgramNumber").Select(x => ushort.Parse(x.Value)));
            foreach (XElement x in root.Elements("DumpFile"))
                DumpFiles[(string)x.Attribute("Name")] = Convert.FromHexString(x.Value.Trim());
            LogLines.AddRange(root.Elements("LogLine").Select(x => x.Value));
            AccSamples.AddRange(root.Elements("AccSample").Select(x => new[] { (short)(int)x.Attribute("X"), (short)(int)x.Attribute("Y"), (short)(int)x.Attribute("Z") }));
            foreach (XElement x in root.Elements("Lock"))
                Locks[(string)x.Attribute("Id")] = new SimulatedLock
                {
                    Password = (string)x.Attribute("Password") ?? string.Empty,
                    Status = Enum.Parse<TstStatus>((string)x.Attribute("Status") ?? nameof(TstStatus.Locked)),
                    BatteryLevel = (int?)x.Attribute("Battery") ?? 0
                };
            foreach (XElement x in root.Elements("Sensor"))
            {
                SensorType type = Enum.Parse<SensorType>((string)x.Attribute("Type"));
                if (!SensorIds.ContainsKey(type))
                    SensorIds[type] = new List<ulong>();
                SensorIds[type].Add(ulong.Parse((string)x.Attribute("Id"), NumberStyles.HexNumber));
            }
            LoginIds.AddRange(root.Elements("LoginId").Select(x => ulong.Parse(x.Value.Trim(), NumberStyles.HexNumber)));
            foreach (XElement x in root.Elements("Sim"))
            {
                SimulatedSim sim = Sims[(int)x.Attribute("Index")];
                sim.Status = typeof(SimStatus).GetField((string)x.Attribute("Status")).GetValue(null) as SimStatus;
                sim.Pin = (string)x.Attribute("Pin") ?? string.Empty;
                sim.PinEnabled = (bool?)x.Attribute("PinEnabled") ?? false;
            }
            foreach (XElement x in root.Elements("Certificate"))
                CertificateFiles[(string)x.Attribute("Path")] = new SimulatedFile
                {
                    Type = Enum.Parse<FileManagementRequestParameterDownloadValue>((string)x.Attribute("Type")),
                    Content = Convert.FromHexString(x.Value.Trim())
                };
            foreach (XElement x in root.Elements("BluetoothDevice"))
            {
                BluetoothNearby[(string)x.Attribute("Address")] = (string)x.Attribute("Name") ?? string.Empty;
                if (x.Attribute("Pin") != null)
                    BluetoothPins[(string)x.Attribute("Address")] = (string)x.Attribute("Pin");
            }
            foreach (XElement x in root.Elements("BleDevice"))
            {
                var device = new SimulatedBleDevice
                {
                    Address = Convert.FromHexString((string)x.Attribute("Address")),
                    SignalStrength = (int?)x.Attribute("SignalStrength") ?? 0,
                    Name = (string)x.Attribute("Name") ?? string.Empty
                };
                foreach (XElement s in x.Elements("Service"))
                {
                    var service = new SimulatedBleService { Uuid = Convert.FromHexString((string)s.Attribute("Uuid")) };
                    service.Characteristics.AddRange(s.Elements("Characteristic").Select(c =>
                        new KeyValuePair<byte[], byte>(Convert.FromHexString((string)c.Attribute("Uuid")), (byte)(int)c.Attribute("Property"))));
                    device.Services.Add(service);
                }
                BleDevices.Add(device);
            }
        }

        private static StatusData ReadStatus(XElement x)
        {
            string value = (string)x.Attribute("Value") ?? string.Empty;
            object converted;
            switch ((string)x.Attribute("Type") ?? "string")
            {
                case "int": converted = int.Parse(value, CultureInfo.InvariantCulture); break;
                case "uint": converted = uint.Parse(value, CultureInfo.InvariantCulture); break;
                case "long": converted = long.Parse(value, CultureInfo.InvariantCulture); break;
                case "ulong": converted = ulong.Parse(value, CultureInfo.InvariantCulture); break;
                case "byte": converted = byte.Parse(value, CultureInfo.InvariantCulture); break;
                case "double": converted = double.Parse(value, CultureInfo.InvariantCulture); break;
                default: converted = value; break;
            }
            string bytes = (string)x.Attribute("Bytes");
            return new StatusData(converted, bytes == null ? null : Convert.FromHexString(bytes));
        }
    }
}

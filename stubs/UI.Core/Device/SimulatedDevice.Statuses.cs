// Stand-in for the device itself: its statuses, outputs, GSM counters, memory card, CAN adapter and server link.
using System.Collections.Generic;
using System.Linq;
using UI.Core.Communication.Responses.AdvancedResponses;

namespace UI.Core.Device.Simulation
{
    public partial class SimulatedDevice
    {
        /// <summary>Status id of the GSM sent data counter; the received data, sent and received SMS counters follow it.</summary>
        public const uint SentDataCounterId = 544;

        /// <summary>Status id of the memory card state: a non-zero byte when a card is present.</summary>
        public const uint MemoryCardStateId = 777;

        /// <summary>Status id of the digital outputs in "&lt;count&gt;&lt;state per output&gt;" form.</summary>
        public const uint DefaultDoutsId = 783;

        /// <summary>Status id of the digital outputs as two bytes: states, then which outputs exist.</summary>
        public const uint DynamicDoutsId = 791;

        /// <summary>Internal statuses by status id (firmware version 770, protocol features 784...).</summary>
        public Dictionary<uint, StatusData> Statuses { get; } = new Dictionary<uint, StatusData>();

        /// <summary>Current values of the I/O elements by I/O id; they are part of the status replies too.</summary>
        public Dictionary<uint, StatusData> IoValues { get; } = new Dictionary<uint, StatusData>();

        /// <summary>Digital outputs, true when switched on; the output id is the index.</summary>
        public List<bool> Douts { get; } = new List<bool>();

        /// <summary>Program numbers the LV-CAN adapter offers.</summary>
        public List<ushort> LvCanProgramNumbers { get; } = new List<ushort>();

        /// <summary>Whether the device can reach its server.</summary>
        public bool ServerReachable { get; set; }

        /// <summary>Crash dump files kept on the memory card, by name.</summary>
        public Dictionary<string, byte[]> DumpFiles { get; } = new Dictionary<string, byte[]>();

        /// <summary>What a status request returns: the statuses, the I/O values and the outputs' state in both forms.</summary>
        public List<KeyValuePair<uint, StatusData>> ReadStatuses()
        {
            var statuses = Statuses.Concat(IoValues).ToList();
            if (Douts.Count > 0)
            {
                string states = string.Concat(Douts.Select(x => x ? '1' : '0'));
                statuses.Add(new KeyValuePair<uint, StatusData>(DefaultDoutsId, new StatusData(Douts.Count + states)));
                byte on = 0, present = 0;
                for (int i = 0; i < Douts.Count && i < 8; i++)
                {
                    present |= (byte)(1 << i);
                    if (Douts[i])
                        on |= (byte)(1 << i);
                }
                statuses.Add(new KeyValuePair<uint, StatusData>(DynamicDoutsId, new StatusData(on, new[] { on, present })));
            }
            return statuses;
        }

        /// <summary>Sets a status to zero, as the device does when one of its counters is reset.</summary>
        public void ResetCounter(uint statusId)
        {
            Statuses[statusId] = new StatusData(0, new byte[4]);
        }

        /// <summary>True when the memory card state is a non-zero byte.</summary>
        public bool MemoryCardPresent => Statuses.TryGetValue(MemoryCardStateId, out StatusData state) && byte.TryParse(state.ConvertedValue?.ToString(), out byte value) && value != 0;
    }
}

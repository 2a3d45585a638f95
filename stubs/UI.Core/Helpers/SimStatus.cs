// Stand-in for UI.Core's SIM card state: one instance per state, got from the device's state code by a cast.
using System.Collections.Generic;
using System.Linq;

namespace UI.Core.Helpers
{
    public sealed class SimStatus
    {
        private static readonly List<SimStatus> All = new List<SimStatus>();

        public static readonly SimStatus Absent = new SimStatus(0, "Absent");
        public static readonly SimStatus Init = new SimStatus(1, "Init");
        public static readonly SimStatus PinNeed = new SimStatus(2, "PIN needed");
        public static readonly SimStatus Entering = new SimStatus(3, "Entering PIN");
        public static readonly SimStatus Working = new SimStatus(4, "Working");
        public static readonly SimStatus PukNeed = new SimStatus(5, "PUK needed");

        private SimStatus(int code, string name)
        {
            Code = code;
            Name = name;
            All.Add(this);
        }

        public int Code { get; }

        public string Name { get; }

        public static explicit operator SimStatus(int code) => All.FirstOrDefault(x => x.Code == code);

        public override string ToString() => Name;
    }
}

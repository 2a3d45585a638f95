// Stand-in for SerialPortWrapper's port locks: one lock per port name held by this process, re-entrant
// for the same port and counted, so each Acquire is matched by one Release.
using System.Collections.Generic;

namespace SerialPortWrapper
{
    public class Locks
    {
        public static Locks Default { get; } = new Locks();

        private readonly Dictionary<string, int> _held = new Dictionary<string, int>();

        /// <summary>Takes the port's lock. The process holds it re-entrantly, so a second Acquire of the same port succeeds at once.</summary>
        public bool Acquire(string port, int timeoutMs)
        {
            lock (_held)
            {
                _held.TryGetValue(port, out int count);
                _held[port] = count + 1;
                return true;
            }
        }

        public void Release(string port)
        {
            lock (_held)
            {
                if (!_held.TryGetValue(port, out int count))
                    return;
                if (count <= 1)
                    _held.Remove(port);
                else
                    _held[port] = count - 1;
            }
        }
    }
}

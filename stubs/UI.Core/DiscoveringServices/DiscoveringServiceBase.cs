// Stand-in for UI.Core's port discovery: reports the simulated devices' ports of one link kind through the messenger.
using System.Collections.Generic;
using SerialPortWrapper;
using UI.Core.Device.Simulation;
using UI.Core.DiscoveringServices.Events;
using UI.Core.EventMessenger;

namespace UI.Core.DiscoveringServices
{
    /// <summary>
    /// Plugging and pulling are reported as they happen (as the system reports them); a run scans for the ports present now
    /// and reports the ones not yet reported, and the reported ones that are gone.
    /// </summary>
    public abstract class DiscoveringServiceBase
    {
        private readonly ConnectionType _connectionType;
        private readonly HashSet<string> _reported = new HashSet<string>();

        protected DiscoveringServiceBase(ConnectionType connectionType)
        {
            _connectionType = connectionType;
        }

        public bool Running { get; private set; }

        public void Initialize()
        {
            Messenger.Instance.Subscribe<DiscoveringServiceStateEventArgs>(this, args =>
            {
                if (args.Running)
                    Run();
                else
                    Stop();
            });
            SimulatedDevice.PortChanged += OnPortChanged;
        }

        public void Run()
        {
            Running = true;
            Messenger.Instance.Send(new DiscoveringEventArgs(_connectionType, DiscoveringState.Running));
            SimulatedDevice device = SimulatedDevice.Default;
            string present = device.Port != null && device.ConnectionType == _connectionType ? device.Port : null;
            foreach (string port in new List<string>(_reported))
            {
                if (port != present)
                    Report(port, false);
            }
            if (present != null && !_reported.Contains(present))
                Report(present, true);
            Messenger.Instance.Send(new DiscoveringEventArgs(_connectionType, DiscoveringState.Stopped));
        }

        public void Stop()
        {
            Running = false;
        }

        private void OnPortChanged(string port, ConnectionType connectionType, bool arrived)
        {
            if (connectionType == _connectionType && _reported.Contains(port) != arrived)
                Report(port, arrived);
        }

        private void Report(string port, bool arrived)
        {
            if (arrived)
                _reported.Add(port);
            else
                _reported.Remove(port);
            Messenger.Instance.Send(new PortChangedEventArgs(port, _connectionType, arrived ? PortState.Arrived : PortState.Removed));
        }
    }
}

// Stand-in for UI.Core's discovery messages: ports coming and going, scans running, and the requests to run or stop discovery.
using System;
using SerialPortWrapper;

namespace UI.Core.DiscoveringServices.Events
{
    public enum PortState
    {
        Arrived,
        Removed
    }

    public class PortChangedEventArgs : EventArgs
    {
        public PortChangedEventArgs(string portName, ConnectionType connectionType, PortState state)
        {
            PortName = portName;
            ConnectionType = connectionType;
            State = state;
        }

        public string PortName { get; }

        public ConnectionType ConnectionType { get; }

        public PortState State { get; }
    }

    public enum DiscoveringState
    {
        Running,
        Stopped
    }

    /// <summary>A scan of one link kind started or ended.</summary>
    public class DiscoveringEventArgs : EventArgs
    {
        public DiscoveringEventArgs(ConnectionType connectionType, DiscoveringState discoveringState)
        {
            ConnectionType = connectionType;
            DiscoveringState = discoveringState;
        }

        public ConnectionType ConnectionType { get; }

        public DiscoveringState DiscoveringState { get; }
    }

    /// <summary>Asks the discovering services to run or to stop.</summary>
    public class DiscoveringServiceStateEventArgs : EventArgs
    {
        public static readonly DiscoveringServiceStateEventArgs Run = new DiscoveringServiceStateEventArgs(true);
        public static readonly DiscoveringServiceStateEventArgs Stop = new DiscoveringServiceStateEventArgs(false);

        private DiscoveringServiceStateEventArgs(bool running)
        {
            Running = running;
        }

        public bool Running { get; }
    }
}

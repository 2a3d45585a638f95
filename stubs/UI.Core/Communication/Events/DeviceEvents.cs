// Stand-in for UI.Core's device event arguments sent through the messenger or raised by the command executor.
using System;
using SerialPortWrapper;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Firmware;

namespace UI.Core.Communication.Events
{
    public enum DeviceRebootState
    {
        Starting,
        DeviceInfoUpdateRequired,
        Completed,
        Failed
    }

    public class RebootEventArgs : EventArgs
    {
        public RebootEventArgs(DeviceRebootState state)
        {
            State = state;
        }

        public DeviceRebootState State { get; }
    }

    public class ResetSpecIdEventArgs : EventArgs
    {
    }

    public class KeywordSetEventArgs : EventArgs
    {
        public KeywordSetEventArgs(KeywordInfo keywordInfo)
        {
            KeywordInfo = keywordInfo;
        }

        public KeywordInfo KeywordInfo { get; }
    }

    public class KeywordChangedEventArgs : EventArgs
    {
        public KeywordChangedEventArgs(KeywordInfo keywordInfo)
        {
            KeywordInfo = keywordInfo;
        }

        public KeywordInfo KeywordInfo { get; }
    }

    /// <summary>A port whose device answered with its info.</summary>
    public class OkPortEventArgs : EventArgs
    {
        public OkPortEventArgs(string portName, ConnectionType connectionType)
        {
            PortName = portName;
            ConnectionType = connectionType;
        }

        public string PortName { get; }

        public ConnectionType ConnectionType { get; }
    }

    /// <summary>A port that gave no device info.</summary>
    public class InvalidPortEventArgs : EventArgs
    {
        public InvalidPortEventArgs(string portName, ConnectionType connectionType)
        {
            PortName = portName;
            ConnectionType = connectionType;
        }

        public string PortName { get; }

        public ConnectionType ConnectionType { get; }
    }

    public class FirmwareUpdatedEventArgs : EventArgs
    {
        public FirmwareUpdatedEventArgs(string portName, FirmwareUpdateState state)
        {
            PortName = portName;
            State = state;
        }

        public string PortName { get; }

        public FirmwareUpdateState State { get; }
    }

    public class IccidStatusChangedEventArgs : EventArgs
    {
        public IccidStatusChangedEventArgs(IccidBindStatus iccidBindStatus)
        {
            IccidBindStatus = iccidBindStatus;
        }

        public IccidBindStatus IccidBindStatus { get; }
    }

    public enum ReadRecordsState
    {
        Initializing,
        Transmitting,
        TransmittionEnd
    }

    /// <summary>Progress of reading records: the state, the records read so far and the error of a failed read.</summary>
    public class ReadRecordsEventArgs : EventArgs
    {
        public ReadRecordsEventArgs(ReadRecordsState readRecordsState, int value, string error)
        {
            ReadRecordsState = readRecordsState;
            Value = value;
            Error = error;
        }

        public ReadRecordsState ReadRecordsState { get; }

        public int Value { get; }

        public string Error { get; }
    }
}

// Stand-in for UI.Core's current device update service: while it runs, it follows the connected device's ICCID binding
// state into the current device and reports each change through the messenger.
using System;
using System.Threading;
using System.Threading.Tasks;
using UI.Core.Communication.Events;
using UI.Core.Device.CurrentDeviceUpdateService.EventArgs;
using UI.Core.Device.Simulation;
using UI.Core.EventMessenger;

namespace UI.Core.Device.CurrentDeviceUpdateService
{
    public class CurrentDeviceUpdateService
    {
        public static CurrentDeviceUpdateService Default { get; } = new CurrentDeviceUpdateService();

        private CancellationTokenSource _running;

        public TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(1);

        public void Initialize()
        {
            Messenger.Instance.Subscribe<CurrentDeviceUpdateServiceHandlingStateChangedEventArgs>(this, args =>
            {
                _running?.Cancel();
                _running = null;
                if (args.Running)
                {
                    _running = new CancellationTokenSource();
                    _ = UpdateLoop(_running.Token);
                }
            });
        }

        private async Task UpdateLoop(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                SimulatedDevice device = SimulatedDevice.Default;
                CurrentDevice currentDevice = ResourceLocator.Find<CurrentDevice>(nameof(CurrentDevice));
                if (device.Connected && currentDevice != null && device.IccidBindStatus != currentDevice.IccidBindStatus)
                {
                    currentDevice.IccidBindStatus = device.IccidBindStatus;
                    Messenger.Instance.Send(new IccidStatusChangedEventArgs(device.IccidBindStatus));
                }
                try
                {
                    await Task.Delay(Interval, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }
    }
}

namespace UI.Core.Device.CurrentDeviceUpdateService.EventArgs
{
    /// <summary>Asks the update service to run or to stop.</summary>
    public class CurrentDeviceUpdateServiceHandlingStateChangedEventArgs : System.EventArgs
    {
        public static readonly CurrentDeviceUpdateServiceHandlingStateChangedEventArgs Run = new CurrentDeviceUpdateServiceHandlingStateChangedEventArgs(true);
        public static readonly CurrentDeviceUpdateServiceHandlingStateChangedEventArgs Stop = new CurrentDeviceUpdateServiceHandlingStateChangedEventArgs(false);

        private CurrentDeviceUpdateServiceHandlingStateChangedEventArgs(bool running)
        {
            Running = running;
        }

        public bool Running { get; }
    }
}

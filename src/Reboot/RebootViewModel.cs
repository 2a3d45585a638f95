/*
 * Runs a device reboot sequence when the view model is initialised: it optionally sends a reboot
 * command, waits, disconnects, waits again, then either requests a device info update or
 * reconnects. Each outcome is reported through OnReboot as a DeviceRebootState, and failures are
 * also posted as notifications through Messenger. KeywordIsSet and RebootWithoutCommand must be
 * set before OnChangedInit runs, since they choose the path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Communication.Events;
using UI.Core.Communication.Events.Notification;
using UI.Core.EventMessenger;
using static Jalterex.Functional.TaskResultExtensions;

namespace NORBETRA.Configurator.Reboot
{
    public sealed class RebootViewModel : ViewModel
    {
        private readonly ICommunication _commandExecutor;

        private readonly TimeSpan DelayBetweenCommands = TimeSpan.FromSeconds(1);
        /// <summary>
        /// In seconds; converted to a TimeSpan before the post-disconnect wait.
        /// </summary>
        private const int DelayAfterReboot = 15;

        public bool KeywordIsSet { private get; set; }

        public bool RebootWithoutCommand { private get; set; }

        /// <summary>
        /// Starts with an empty handler, so Invoke needs no null check even with no subscribers.
        /// </summary>
        public event EventHandler<RebootEventArgs> OnReboot = (a, b) => { };

        public RebootViewModel()
        {
            _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor", false);
        }

        /// <summary>
        /// Being async void, the caller cannot await it; the result reaches listeners only through
        /// OnReboot.
        /// </summary>
        public override async void OnChangedInit()
        {
            var cts = new CancellationTokenSource();

            // With RebootWithoutCommand set, no reboot command is sent, but the disconnect and
            // wait still run.
            if (!RebootWithoutCommand)
            {
                var rebootResult = await _commandExecutor.OnRebootAsyncCommand(cts.Token);
                if (rebootResult.IsFailure)
                {
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Failed to reboot, please try again."));
                    OnReboot.Invoke(this, new RebootEventArgs(DeviceRebootState.Failed));
                    return;
                }
            }

            await Task.Delay(DelayBetweenCommands, cts.Token);

            var disconnectResult = await _commandExecutor.OnDisconnectAsyncCommand(cts.Token);
            if (disconnectResult.IsFailure)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("disconnect_fail_retry", "Failed to disconnect, please try again"));
                OnReboot.Invoke(this, new RebootEventArgs(DeviceRebootState.Failed));
                return;
            }

            await Task.Delay(TimeSpan.FromSeconds(DelayAfterReboot), cts.Token);

            // Either flag ends the sequence without reconnecting; the state is both raised on
            // OnReboot and broadcast via Messenger.
            if (KeywordIsSet || RebootWithoutCommand)
            {
                OnReboot.Invoke(this, new RebootEventArgs(DeviceRebootState.DeviceInfoUpdateRequired));
                Messenger.Instance.Send(new RebootEventArgs(DeviceRebootState.DeviceInfoUpdateRequired));

                return;
            }

            // Completed is reported only if the reconnect succeeds; otherwise the state is Failed.
            await _commandExecutor.OnConnectAsyncCommand(cts.Token, true)
                .OnSuccess(() => OnReboot.Invoke(this, new RebootEventArgs(DeviceRebootState.Completed)))
                .OnFailure(() =>
                {
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure("connect_fail_retry", "Failed to connect, please try again"));
                    OnReboot.Invoke(this, new RebootEventArgs(DeviceRebootState.Failed));
                });
        }
    }
}

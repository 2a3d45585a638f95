/*
 * Exposes a device's GSM status values and socket models for binding, plus four async commands
 * that each ask the command executor to reset one counter. A failed call sends its error as a
 * failure notification through the shared messenger. A successful call zeroes the matching
 * InternalStatuses entry locally and raises a change notification, so the view updates without
 * re-reading the device.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NORBETRA.Configurator.DeviceInternalStatuses.Sockets.Model;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Communication.Events.Notification;
using EventMessenger = UI.Core.EventMessenger;

namespace NORBETRA.Configurator.DeviceInternalStatuses.TabControl.Gsm
{
    public class GsmViewModel : ViewModel
    {
        /// <summary>
        /// Resolved once per instance when field initializers run, before the constructor body; all
        /// four handlers share it.
        /// </summary>
        private readonly ICommunication _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor", false);

        /// <summary>
        /// Must be assigned and hold keys 544 to 547 before any reset succeeds, because the
        /// handlers index it directly and a missing key throws.
        /// </summary>
        private Dictionary<uint, InternalStatus> _internalStatuses;
        private ICollection<SocketsModelBase> _sockets;

        public Dictionary<uint, InternalStatus> InternalStatuses
        {
            get => _internalStatuses;
            set => SetProperty(ref _internalStatuses, value);
        }

        public ICollection<SocketsModelBase> Sockets
        {
            get => _sockets;
            set => SetProperty(ref _sockets, value);
        }

        public AsyncCommand ResetSentData { get; }
        public AsyncCommand ResetReceivedData { get; }
        public AsyncCommand ResetReceivedSms { get; }
        public AsyncCommand ResetSentSms { get; }

        public GsmViewModel()
        {
            // Each command wraps a handler that passes its CancellationToken through to the
            // executor call.
            ResetSentData = new AsyncCommand(OnResetSentData);
            ResetReceivedData = new AsyncCommand(OnResetReceivedData);
            ResetSentSms = new AsyncCommand(OnResetSentSms);
            ResetReceivedSms = new AsyncCommand(OnResetReceivedSms);
        }

        private async Task OnResetSentData(CancellationToken token)
        {
            var result = await _commandExecutor.OnResetSentData(token);

            if (result.IsFailure)
            {
                EventMessenger.Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error));
            }
            else
            {
                // Changing Value inside the dictionary bypasses the InternalStatuses setter, so
                // SetProperty never fires; the explicit notification below makes bindings re-read
                // it.
                InternalStatuses[544u].Value = 0;
                OnPropertyChanged(nameof(InternalStatuses));
            }
        }

        private async Task OnResetReceivedData(CancellationToken token)
        {
            var result = await _commandExecutor.OnResetReceivedData(token);

            if (result.IsFailure)
            {
                EventMessenger.Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error));
            }
            else
            {
                // Same pattern as the sent-data reset, keyed 545 instead of 544.
                InternalStatuses[545u].Value = 0;
                OnPropertyChanged(nameof(InternalStatuses));
            }
        }

        private async Task OnResetSentSms(CancellationToken token)
        {
            var result = await _commandExecutor.OnResetSentSms(token);

            if (result.IsFailure)
            {
                EventMessenger.Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error));
            }
            else
            {
                InternalStatuses[546u].Value = 0;
                OnPropertyChanged(nameof(InternalStatuses));
            }
        }

        private async Task OnResetReceivedSms(CancellationToken token)
        {
            var result = await _commandExecutor.OnResetReceivedSms(token);

            if (result.IsFailure)
            {
                EventMessenger.Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error));
            }
            else
            {
                // Only a successful reset reaches this line; a failed one leaves the shown value
                // unchanged.
                InternalStatuses[547u].Value = 0;
                OnPropertyChanged(nameof(InternalStatuses));
            }
        }
    }
}

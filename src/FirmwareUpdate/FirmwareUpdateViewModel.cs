using System;
using System.Threading;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Communication.Events.Notification;
using UI.Core.EventMessenger;

namespace NORBETRA.Configurator.FirmwareUpdate
{
    /// <summary>
    /// The firmware screen: writes the chosen firmware file to the device when it is shown. The
    /// device restarts on the new firmware and the wizard reconnects it; a failed update raises
    /// Failure.
    /// </summary>
    [DynamicContent(typeof(FirmwareUpdateView))]
    public class FirmwareUpdateViewModel : ViewModel
    {
        private readonly CommandExecutor _commandExecutor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor), false);
        private bool _updating;

        public event EventHandler Failure;

        public FirmwareUpdateViewModel(string firmwareFilePath)
        {
            FirmwareFilePath = firmwareFilePath;
        }

        public string FirmwareFilePath { get; }

        public bool Updating
        {
            get => _updating;
            set => SetProperty(ref _updating, value);
        }

        public override async void OnChangedInit()
        {
            Updating = true;
            var result = await _commandExecutor.OnUpdateFirmwareAsyncCommand(FirmwareFilePath, CancellationToken.None);
            Updating = false;
            if (result.IsFailure)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure($"Firmware update failed. {result.Error}"));
                Failure?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

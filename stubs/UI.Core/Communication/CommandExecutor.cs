// Stand-in for UI.Core's device link: the command executor, answering from the in-memory SimulatedDevice.
// Namespace UI.Core, not UI.Core.Communication: callers such as RebootViewModel reach CommandExecutor/ICommunication with `using UI.Core;` only.
// AdvancedResponse values given here: GetIccidBindStatus -> IccidBindStatus; BindIccid/UnlockIccid -> bool (code accepted);
// GetSingleParameterData -> the StatusData of that status id.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using SerialPortWrapper;
using UI.Core.Communication;
using UI.Core.Communication.Events;
using UI.Core.Communication.Requests;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Device;
using UI.Core.Device.Simulation;
using UI.Core.EventMessenger;
using UI.Core.Factory;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Firmware;
using XmlConfiguration = Configuration.Generator.Shared.XmlModels.Configuration;

namespace UI.Core
{
    public partial class CommandExecutor : ICommunication
    {
        private const string NoDeviceError = "No device on port";
        private const string NotAuthorizedError = "Device is protected by a keyword";

        private CurrentDevice _currentDevice;

        public CommandExecutor()
        {
            DisconnectAsyncCommand = new AsyncCommand(OnDisconnectAsyncCommand);
        }

        /// <summary>The device this executor talks to; SimulatedDevice.Default unless a test gives another.</summary>
        public SimulatedDevice Device { get; set; } = SimulatedDevice.Default;

        /// <summary>The program's current device, whose port the session commands use.</summary>
        public CurrentDevice CurrentDevice
        {
            get => _currentDevice ?? (_currentDevice = ResourceLocator.Find<CurrentDevice>(nameof(CurrentDevice)));
            set => _currentDevice = value;
        }

        public event EventHandler<ReadRecordsEventArgs> ReadRecords;

        public IAsyncCommand DisconnectAsyncCommand { get; }

        private bool At(string port) => port != null && string.Equals(Device.Port, port, StringComparison.OrdinalIgnoreCase);

        private bool SessionOpen => Device.Connected && At(CurrentDevice?.Port);

        private bool Authorized => Device.Authorized || !Device.Secured;

        private KeywordInfo KeywordState(bool resultSuccess) => new KeywordInfo
        {
            ResultSuccess = resultSuccess,
            IsAuthorized = Authorized,
            IsLocked = Device.Locked,
            IsSecured = Device.Secured,
            RetryLeft = Device.KeywordRetryLeft
        };

        /// <summary>Opens a session on the current device's port; <paramref name="waitForDevice"/> gives a restarting device up to 10 s to come back.</summary>
        public async Task<Result> OnConnectAsyncCommand(CancellationToken cancellationToken, bool waitForDevice)
        {
            string port = CurrentDevice?.Port;
            for (int i = 0; waitForDevice && !At(port) && i < 10; i++)
                await Task.Delay(1000, cancellationToken);
            if (!At(port))
                return Result.Fail($"{NoDeviceError} {port}");
            Device.Connected = true;
            CurrentDevice.Connected = true;
            CurrentDevice.Authorized = Authorized;
            return Result.Ok();
        }

        public async Task<Result> OnDisconnectAsyncCommand(CancellationToken cancellationToken)
        {
            if (SessionOpen)
            {
                Device.Connected = false;
                Device.Authorized = false;
            }
            // Also after the device ended the session itself (a reboot): the program holds no session.
            CurrentDevice.Connected = false;
            return Result.Ok();
        }

        public async Task<Result<DeviceInfo>> OnGetDeviceInfoFromPort(string port, ConnectionType connectionType, CancellationToken cancellationToken = default)
        {
            if (!At(port) || Device.ConnectionType != connectionType)
                return Result.Fail<DeviceInfo>($"{NoDeviceError} {port}");
            return Result.Ok(Device.ReadInfo());
        }

        public async Task<Result<DeviceInfo>> OnGetDeviceInfo(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<DeviceInfo>(NotConnectedError);
            return Result.Ok(Device.ReadInfo());
        }

        public async Task<Result<KeywordInfo>> GetKeywordStatus(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<KeywordInfo>(NotConnectedError);
            return Result.Ok(KeywordState(true));
        }

        /// <summary>Keyword state of the device on the port, asked before a session is opened; <paramref name="updateStatus"/> passes it to the current device.</summary>
        public async Task<Result<KeywordInfo>> GetKeywordStatus(string port, bool updateStatus, CancellationToken cancellationToken)
        {
            if (!At(port))
                return Result.Fail<KeywordInfo>($"{NoDeviceError} {port}");
            KeywordInfo info = KeywordState(true);
            if (updateStatus && CurrentDevice != null)
                CurrentDevice.Authorized = info.IsAuthorized;
            return Result.Ok(info);
        }

        public async Task<Result<KeywordInfo>> EnterKeyword(string keyword, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<KeywordInfo>(NotConnectedError);
            bool accepted = Device.EnterKeyword(keyword);
            CurrentDevice.Authorized = Authorized;
            return Result.Ok(KeywordState(accepted));
        }

        /// <summary>The code a locked device shows; the user trades it for its unlock key.</summary>
        public async Task<Result<string>> OnGetUnlockCode(string port, CancellationToken cancellationToken)
        {
            if (!At(port))
                return Result.Fail<string>($"{NoDeviceError} {port}");
            if (!Device.Locked)
                return Result.Fail<string>("Device is not locked");
            return Result.Ok(Device.LockCode);
        }

        /// <summary>A right key lifts the lock and gives the keyword retries back; the keyword is still needed after it.</summary>
        public async Task<Result<KeywordInfo>> UnlockDevice(string code, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<KeywordInfo>(NotConnectedError);
            bool accepted = Device.Locked && string.Equals(code, Device.UnlockKey, StringComparison.Ordinal);
            if (accepted)
            {
                Device.Locked = false;
                Device.KeywordRetryLeft = SimulatedDevice.KeywordRetries;
            }
            return Result.Ok(KeywordState(accepted));
        }

        /// <summary>Sets a keyword on a device that has none; both entries must match.</summary>
        public async Task<Result<KeywordInfo>> SetKeyword(string keyword, string keywordRepeat, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<KeywordInfo>(NotConnectedError);
            bool accepted = !Device.Secured && !string.IsNullOrEmpty(keyword) && string.Equals(keyword, keywordRepeat, StringComparison.Ordinal);
            if (accepted)
            {
                Device.Keyword = keyword;
                Device.Authorized = true;
                CurrentDevice.Keyword = keyword;
            }
            return Result.Ok(KeywordState(accepted));
        }

        /// <summary>Replaces the keyword when the old one is right (the same old and new keyword only checks it).</summary>
        public async Task<Result<KeywordInfo>> ChangeKeyword(string oldKeyword, string newKeyword, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<KeywordInfo>(NotConnectedError);
            bool accepted = Device.Secured && !string.IsNullOrEmpty(newKeyword) && string.Equals(oldKeyword, Device.Keyword, StringComparison.Ordinal);
            if (accepted)
            {
                Device.Keyword = newKeyword;
                Device.Authorized = true;
                CurrentDevice.Keyword = newKeyword;
            }
            return Result.Ok(KeywordState(accepted));
        }

        public async Task<Result<KeywordInfo>> RemoveKeyword(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<KeywordInfo>(NotConnectedError);
            bool accepted = Device.Secured && Authorized;
            if (accepted)
            {
                Device.Keyword = null;
                CurrentDevice.Keyword = null;
            }
            return Result.Ok(KeywordState(accepted));
        }

        /// <summary>The value of one status parameter (e.g. 784, the status protocol features).</summary>
        public async Task<Result<AdvancedResponse>> GetSingleParameterData(DeviceStatusParameterId parameterId, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<AdvancedResponse>(NotConnectedError);
            if (!Device.Statuses.TryGetValue((uint)parameterId, out var value))
                return Result.Fail<AdvancedResponse>($"Device has no parameter {(uint)parameterId}");
            return Result.Ok(new AdvancedResponse(value));
        }

        public async Task<Result<AdvancedResponse>> GetIccidBindStatus(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<AdvancedResponse>(NotConnectedError);
            return Result.Ok(new AdvancedResponse(Device.IccidBindStatus));
        }

        /// <summary>A right activation code binds the device to its SIM card.</summary>
        public async Task<Result<AdvancedResponse>> BindIccid(string activationCode, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<AdvancedResponse>(NotConnectedError);
            bool accepted = string.Equals(activationCode, Device.IccidActivationCode, StringComparison.Ordinal);
            if (accepted)
                Device.IccidBindStatus = IccidBindStatus.Bind;
            return Result.Ok(new AdvancedResponse(accepted));
        }

        /// <summary>A right activation code lifts the binding (and so unlocks a device locked to another SIM).</summary>
        public async Task<Result<AdvancedResponse>> UnlockIccid(string activationCode, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<AdvancedResponse>(NotConnectedError);
            bool accepted = string.Equals(activationCode, Device.IccidActivationCode, StringComparison.Ordinal);
            if (accepted)
                Device.IccidBindStatus = IccidBindStatus.NotInitialized;
            return Result.Ok(new AdvancedResponse(accepted));
        }

        /// <summary>All parameter values of the device, id to value text.</summary>
        public async Task<Result<Dictionary<int, object>>> OnReadConfigurationAsyncCommand(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<Dictionary<int, object>>(NotConnectedError);
            if (!Authorized)
                return Result.Fail<Dictionary<int, object>>(NotAuthorizedError);
            return Result.Ok(Device.Parameters.ToDictionary(x => x.Key, x => (object)x.Value));
        }

        /// <summary>
        /// Writes the changed values (id to value). The device holds every parameter of its configuration (the property store's),
        /// listed in its description or not; it takes none of the values if one is for a parameter it lacks.
        /// </summary>
        public async Task<Result> OnStoreConfigurationAsyncCommand(Dictionary<int, object> changes, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            if (!Authorized)
                return Result.Fail(NotAuthorizedError);
            int[] unknown = changes.Keys.Where(id => !Device.Parameters.ContainsKey(id) && !PropertyVault.Default.Properties.ContainsKey(id)).ToArray();
            if (unknown.Length > 0)
                return Result.Fail($"Device has no parameter {string.Join(", ", unknown)}");
            foreach (KeyValuePair<int, object> change in changes)
                Device.Parameters[change.Key] = Convert.ToString(change.Value, CultureInfo.InvariantCulture);
            return Result.Ok();
        }

        /// <summary>
        /// Saves the configuration's header and the property store's values as a .cfg file: "name:value;" pairs, the names
        /// HwVersion, Version and SpecId and then every parameter id.
        /// </summary>
        public async Task<Result> OnStoreConfigurationToFileAsyncCommand(Result<XmlConfiguration> configuration, string path, CancellationToken cancellationToken)
        {
            if (configuration.IsFailure)
                return Result.Fail(configuration.Error);
            var text = new StringBuilder()
                .Append($"HwVersion:{configuration.Value.HwVersion};\n")
                .Append($"Version:{configuration.Value.Version};\n")
                .Append($"SpecId:{configuration.Value.SpecId};\n");
            foreach (KeyValuePair<int, DynamicPropertyBase> property in PropertyVault.Default.Properties.OrderBy(x => x.Key))
                text.Append($"{property.Key}:{Convert.ToString(property.Value.GetValue(), CultureInfo.InvariantCulture)};\n");
            try
            {
                await File.WriteAllTextAsync(path, text.ToString(), cancellationToken);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return Result.Fail(exception.Message);
            }
            return Result.Ok();
        }

        /// <summary>Restores the factory value of every parameter.</summary>
        public async Task<Result> OnResetToDefaultAsyncCommand(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            if (!Authorized)
                return Result.Fail(NotAuthorizedError);
            foreach (KeyValuePair<int, string> parameter in Device.DefaultParameters)
                Device.Parameters[parameter.Key] = parameter.Value;
            return Result.Ok();
        }

        /// <summary>Writes the device's records to the file, reporting progress through <see cref="ReadRecords"/>, and deletes them from the device when asked.</summary>
        public async Task<Result> OnReadRecordsAsyncCommand(FileInfo file, CancellationToken cancellationToken, bool deleteRecords)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            ReadRecords?.Invoke(this, new ReadRecordsEventArgs(ReadRecordsState.Initializing, 0, null));
            int count = 0;
            try
            {
                using (FileStream stream = file.Create())
                {
                    foreach (byte[] record in Device.Records)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        await stream.WriteAsync(record, 0, record.Length, cancellationToken);
                        ReadRecords?.Invoke(this, new ReadRecordsEventArgs(ReadRecordsState.Transmitting, ++count, null));
                    }
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is OperationCanceledException)
            {
                ReadRecords?.Invoke(this, new ReadRecordsEventArgs(ReadRecordsState.TransmittionEnd, count, exception.Message));
                return Result.Fail(exception.Message);
            }
            if (deleteRecords)
                Device.Records.Clear();
            ReadRecords?.Invoke(this, new ReadRecordsEventArgs(ReadRecordsState.TransmittionEnd, count, null));
            return Result.Ok();
        }

        /// <summary>
        /// Writes a firmware image (*.e.XIM or *.bin) to the device: the device restarts on it and takes the file name without
        /// those extensions as its firmware version; the wizard sees the port go and come back and reconnects.
        /// </summary>
        public async Task<Result> OnUpdateFirmwareAsyncCommand(string firmwareFilePath, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            byte[] image;
            try
            {
                image = await File.ReadAllBytesAsync(firmwareFilePath, cancellationToken);
            }
            catch (IOException exception)
            {
                return Result.Fail(exception.Message);
            }
            if (image.Length == 0)
                return Result.Fail("Firmware file is empty");
            string version = Path.GetFileName(firmwareFilePath);
            foreach (string extension in new[] { ".e.XIM", ".bin" })
            {
                if (version.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                    version = version.Substring(0, version.Length - extension.Length);
            }
            Messenger.Instance.Send(new FirmwareUpdatedEventArgs(Device.Port, FirmwareUpdateState.Initializing));
            Device.Flash(image, version);
            return Result.Ok();
        }

        /// <summary>Restarts the device; the session ends and has to be opened again.</summary>
        public async Task<Result> OnRebootAsyncCommand(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            Device.Reboot();
            return Result.Ok();
        }
    }
}

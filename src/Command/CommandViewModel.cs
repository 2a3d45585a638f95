/*
 * Backs the configurator's command bar: each public IAsyncCommand wraps a handler that reads,
 * stores, resets, imports or exports device parameters, updates firmware, dumps records or
 * reboots. Parameter values move between the connected device (through the command executor),
 * files on disk (through FileStore) and the shared PropertyVault, which holds the values the
 * editors show and which changes are pending. Device-facing handlers raise CommandRunning with
 * true before their work and false afterwards, mostly from a finally block. Yes/No prompts go
 * through the awaitable notification, and callers abandon the action on a failure result. Outcomes
 * reach the user as localized messages through the Messenger, and firmware updates and reboots are
 * only announced through events.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.DeviceInternalStatuses;
using NORBETRA.Configurator.Events;
using NORBETRA.Configurator.LoadSettings;
using NORBETRA.Configurator.Properties;
using NORBETRA.Configurator.Utils;
using Configuration.Generator;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Portation;
using Microsoft.Win32;
using Jalterex.Functional;
using Jalterex.Wpf.Localization;
using UI.Core;
using UI.Core.Communication;
using UI.Core.Communication.Events;
using UI.Core.Communication.Events.Notification;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.EventMessenger;
using UI.Core.Factory;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Extensions;
using Unity;
using log4net;
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.Command
{
    /// <summary>
    /// Resolves all collaborators itself in the parameterless constructor, so CurrentDevice,
    /// CommandExecutor and the container registrations must be available before an instance is
    /// created.
    /// </summary>
    public class CommandViewModel : ViewModel
    {
        /// <summary>
        /// The logger is named after the declaring type and is used only when a device read reaches
        /// its failure handler.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod()!.DeclaringType);

        private readonly CurrentDevice _currentDevice;
        /// <summary>
        /// Declared as ICommunication but filled with the CommandExecutor resource; every device
        /// operation and the file export in this class goes through it.
        /// </summary>
        private readonly ICommunication _commandExecutor;
        /// <summary>
        /// Provide() returns the current configuration description as a Result; its Version,
        /// HwVersion and SpecId key the load settings and the file compatibility checks.
        /// </summary>
        private readonly IConfigurationProvider _configurationProvider;
        /// <summary>
        /// Shows a Yes/No prompt and completes when the user answers; every caller here treats an
        /// IsFailure result as a refusal.
        /// </summary>
        private readonly IAwaitableCallBackNotification _awaitableCallBackNotification;

        private CommandModel _commandModel;
        /// <summary>
        /// Set only after a successful device read, unlike _currentDevice.AreParametersLoaded,
        /// which is also set on a failed vault update, in offline mode and when defaults are
        /// loaded.
        /// </summary>
        private bool _areParametersLoaded;

        /// <summary>
        /// These three events start with an empty delegate, so the handlers below can invoke them
        /// directly without a null check.
        /// </summary>
        public event FirmwareUpdateEventHandler OnFirmwareUpdate = delegate { };
        public event EventHandler<RebootEventArgs> OnReboot = delegate { };
        public event EventHandler<bool> CommandRunning = delegate { };

        /// <summary>
        /// These two have no default handler and are raised with ?.Invoke; the device event fires
        /// after read values reach the vault, the file event after imported values do.
        /// </summary>
        public event EventHandler OnReadConfigurationFromDevice;
        public event EventHandler OnReadConfigurationFromFile;

        public IAsyncCommand ReadConfigurationAsyncCommand { get; }
        public IAsyncCommand StoreConfigurationAsyncCommand { get; }
        public IAsyncCommand ReadConfigurationFromFileAsyncCommand { get; }
        public IAsyncCommand StoreConfigurationToFileAsyncCommand { get; }
        public IAsyncCommand ResetToDefaultAsyncCommand { get; }
        public IAsyncCommand UpdateFirmwareAsyncCommand { get; }
        public IAsyncCommand ReadRecordsToFileAsyncCommand { get; }
        public IAsyncCommand RebootDeviceAsyncCommand { get; }

        public CommandModel CommandModel
        {
            get => _commandModel;
            // SetProperty raises change notification, so assigning a new model rebinds the view;
            // the device handler below only changes flags on the current instance.
            set => SetProperty(ref _commandModel, value);
        }

        private bool AreParametersLoaded
        {
            get => _areParametersLoaded;
            set => SetProperty(ref _areParametersLoaded, value);
        }

        public CommandViewModel()
        {
            // The device and executor are fetched by name from the resource locator rather than
            // created here.
            _currentDevice = ResourceLocator.Find<CurrentDevice>(nameof(CurrentDevice), false);
            _commandExecutor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor), false);
            _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>()!;
            _awaitableCallBackNotification = DependencyFactory.Container.Resolve<IAwaitableCallBackNotification>();

            CommandModel = new CommandModel();

            ReadConfigurationAsyncCommand = new AsyncCommand(OnReadConfigurationAsyncCommand);
            StoreConfigurationAsyncCommand = new AsyncCommand(OnStoreConfigurationAsyncCommand);
            ReadConfigurationFromFileAsyncCommand = new AsyncCommand(OnReadConfigurationFromFileAsyncCommand);
            StoreConfigurationToFileAsyncCommand = new AsyncCommand(OnStoreConfigurationToFileAsyncCommand);
            ResetToDefaultAsyncCommand = new AsyncCommand(OnResetToDefaultAsyncCommand);
            UpdateFirmwareAsyncCommand = new AsyncCommand(OnUpdateFirmwareAsyncCommand);
            ReadRecordsToFileAsyncCommand = new AsyncCommand(OnReadRecordsToFileAsyncCommand);
            RebootDeviceAsyncCommand = new AsyncCommand(OnRebootDeviceAsyncCommand);
            // Subscribed last, after CommandModel is assigned, because the handler writes to
            // CommandModel's visibility flags.
            _currentDevice.PropertyChanged += CurrentDevice_PropertyChanged;
        }

        /// <summary>
        /// Reacts only to ConfigurationType changes, compared ordinally by property name, and maps
        /// them to button visibility: NotSet hides everything, Offline shows only file commands,
        /// any other value shows both groups.
        /// </summary>
        private void CurrentDevice_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (!string.Equals(e.PropertyName, nameof(CurrentDevice.ConfigurationType), StringComparison.Ordinal))
            {
                return;
            }

            //Enable disable buttons based on connection status
            switch (_currentDevice.ConfigurationType)
            {
                case ConfigurationType.NotSet:
                    CommandModel.ShowDeviceCommands = false;
                    CommandModel.ShowFileCommands = false;
                    break;
                case ConfigurationType.Offline:
                    // Offline mode never reaches a device read, so the device's loaded flag is set
                    // here instead.
                    _currentDevice.AreParametersLoaded = true;
                    CommandModel.ShowDeviceCommands = false;
                    CommandModel.ShowFileCommands = true;
                    break;
                default:
                    CommandModel.ShowDeviceCommands = true;
                    CommandModel.ShowFileCommands = true;
                    break;
            }
        }

        /// <summary>
        /// Runs only when the configuration provider succeeds. The load type stored for this
        /// Version, HwVersion and SpecId is fetched; if none is recorded, the settings are
        /// initialized and the type is read again so the second lookup sees the initial value. Only
        /// LoadFromFile acts offline: the stored file goes through the same import path as a manual
        /// import, including its version prompts.
        /// </summary>
        public async Task LoadOfflineDefaultValues()
        {
            await _configurationProvider.Provide().OnSuccess(async configuration =>
                {
                    var loadType = SettingsHelper.GetLoadType(configuration.Version, configuration.HwVersion, configuration.SpecId);
                    if (loadType == LoadType.NotSet)
                    {
                        SettingsHelper.InitializeLoadSettings(configuration.Version, configuration.HwVersion, configuration.SpecId);
                        loadType = SettingsHelper.GetLoadType(configuration.Version, configuration.HwVersion, configuration.SpecId);
                    }

                    if (loadType == LoadType.LoadFromFile)
                    {
                        var installConfigurationPath = SettingsHelper.GetLoadFileName(configuration.Version, configuration.HwVersion, configuration.SpecId);
                        await OnReadConfigurationFromFileInternal(installConfigurationPath, CancellationToken.None);
                    }
                }
            );
        }

        /// <summary>
        /// Uses the same load-type lookup as the offline variant, then decides how a connected
        /// device's editor is filled. LoadDefaults reads nothing, marks the device as loaded and
        /// reports that defaults are in use; LoadFromDevice reads from the device; LoadFromFile
        /// reads from the device and then imports the stored file over those values. Any other load
        /// type does nothing.
        /// </summary>
        public async Task LoadOnlineDefaultValues()
        {
            await _configurationProvider.Provide()
                .OnSuccess(async configuration =>
                {
                    var loadType = SettingsHelper.GetLoadType(configuration.Version, configuration.HwVersion, configuration.SpecId);

                    if (loadType == LoadType.NotSet)
                    {
                        SettingsHelper.InitializeLoadSettings(configuration.Version, configuration.HwVersion, configuration.SpecId);
                        loadType = SettingsHelper.GetLoadType(configuration.Version, configuration.HwVersion, configuration.SpecId);
                    }

                    switch (loadType)
                    {
                        case LoadType.LoadDefaults:
                            _currentDevice.AreParametersLoaded = true;
                            Messenger.Instance.Send(MessageNotificationEventArgs
                                .Success(LanguageDictionary.Current.Translate(
                                    "notification.default_parameters_loaded", null, "Default Parameters loaded"))
                            );
                            break;
                        case LoadType.LoadFromFile:
                            // The device read is awaited first, so the file import is applied
                            // after the vault already holds freshly read device values.
                            await OnReadConfigurationAsyncCommand(CancellationToken.None);
                            var loadFileName = SettingsHelper.GetLoadFileName(configuration.Version, configuration.HwVersion, configuration.SpecId);
                            await OnReadConfigurationFromFileInternal(loadFileName, CancellationToken.None);
                            break;
                        case LoadType.LoadFromDevice:
                            await OnReadConfigurationAsyncCommand(CancellationToken.None);
                            break;
                    }
                }
            );
        }

        /// <summary>
        /// Reads all parameters from the device into PropertyVault. Conditional picks one of two
        /// continuations on the read result. On success the values go into the vault; if that chain
        /// stays successful, both loaded flags are set, OnReadConfigurationFromDevice is raised and
        /// a success message is sent, while a failure on that chain logs and reports a generic
        /// error. A failed read shows the failure text with the executor's error appended and
        /// yields a failed Result. CommandRunning is cleared in finally even when an exception
        /// escapes.
        /// </summary>
        private async Task OnReadConfigurationAsyncCommand(CancellationToken token)
        {
            try
            {
                CommandRunning(this, true);

                await _commandExecutor.OnReadConfigurationAsyncCommand(token)
                    .Conditional(readResult => readResult.IsSuccess, readResult =>
                        readResult
                            .OnSuccess(parameters => PropertyVault.Default.UpdatePropertyVaultWithNewValues(parameters))
                            .OnSuccess(() =>
                                {
                                    _currentDevice.AreParametersLoaded = true;
                                    AreParametersLoaded = true;

                                    OnReadConfigurationFromDevice?.Invoke(this, EventArgs.Empty);

                                    Messenger.Instance.Send(MessageNotificationEventArgs
                                        .Success(LanguageDictionary.Current.Translate(
                                            "notification.parameters_loaded", null, "Parameters loaded from device")));
                                }
                            ).OnFailure(result =>
                            {
                                // Unlike the success path, only the device flag is set here; the
                                // local AreParametersLoaded keeps its previous value.
                                _currentDevice.AreParametersLoaded = true;
                                Log.ErrorFormat("Failed to load parameters : {0}", result.Error);
                                Messenger.Instance.Send(MessageNotificationEventArgs
                                    .Failure(LanguageDictionary.Current.Translate(
                                        "notification.load_parameters_fail", null, "Failed to load parameters from device")));
                                }
                            ),
                        readResult =>
                        {
                            Messenger.Instance.Send(MessageNotificationEventArgs
                                .Failure($"{LanguageDictionary.Current.Translate("notification.load_parameters_fail", null, "Failed to load parameters from device")}. {readResult.Error}"));
                            return Task.FromResult(Result.Fail(readResult.Error));
                        });
            }
            finally
            {
                CommandRunning(this, false);
            }
        }

        /// <summary>
        /// Writes only changed parameters to the device. It returns early, without raising
        /// CommandRunning, when the current view has validation errors. ResolveChanges yields the
        /// pending entries, and Ensure turns an empty set into a failure with an informational
        /// message, so nothing is sent. Otherwise the entries go to the device, and the vault is
        /// updated with them only after the store succeeds, so a failed store leaves the vault
        /// untouched.
        /// </summary>
        public async Task OnStoreConfigurationAsyncCommand(CancellationToken token)
        {
            if (!CurrentViewModelIsValid())
            {
                return;
            }

            try
            {
                CommandRunning(this, true);

                await PropertyVault.Default.ResolveChanges()
                    .Ensure(propertyEntries => propertyEntries.Count > 0,
                        "No changes found", () =>
                        {
                            Messenger.Instance.Send(MessageNotificationEventArgs.Info("Nothing to save"));
                        })
                    .OnSuccess(async propertyEntries => await _commandExecutor.OnStoreConfigurationAsyncCommand(propertyEntries, token)
                        .OnSuccess(() => PropertyVault.Default.UpdateVault(propertyEntries))
                        .OnSuccess(() =>
                        {
                            Messenger.Instance.Send(MessageNotificationEventArgs
                                .Success(LanguageDictionary.Current.Translate(
                                    "notification.parameters_saved", null, "Parameters saved")));
                        })
                        .OnFailure(result =>
                        {
                            // Long errors are cut to 100 characters: a 150-character error shows
                            // as ": " plus its first 100 characters plus " ...", while a
                            // 40-character error is shown whole, followed by a space.
                            Messenger.Instance.Send(MessageNotificationEventArgs
                                .Failure(LanguageDictionary.Current.Translate(
                                        "notification.conf_save_error", null, "Failed to save configuration") +
                                    $": {(result.Error.Length > 100 ? result.Error.Substring(0, 100) : result.Error)} " +
                                    $"{(result.Error.Length > 100 ? "..." : string.Empty)}"));
                        })
                    );
            }
            finally
            {
                CommandRunning(this, false);
            }
        }

        /// <summary>
        /// The confirmation comes before CommandRunning is raised, so a refusal leaves the UI state
        /// unchanged. OnBoth clears CommandRunning whatever the reset result is. On success the
        /// parameters are read back so the vault reflects what the device now holds; that read
        /// raises and clears CommandRunning again by itself.
        /// </summary>
        private async Task OnResetToDefaultAsyncCommand(CancellationToken cancellationToken)
        {
            var input = await _awaitableCallBackNotification.Start(NotificationType.YesNo, "Do you really want to reset all settings to default?", "Reset to default");

            if (input.IsFailure)
            {
                return;
            }

            CommandRunning(this, true);

            var result = await _commandExecutor.OnResetToDefaultAsyncCommand(cancellationToken)
                       .OnBoth(() => CommandRunning(this, false));

            if (result.IsFailure)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.reset_fail", null, "Reset failed")));
                CommandRunning(this, false);
            }
            else
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Success(LanguageDictionary.Current.Translate("notification.reset_success", null, "Reset succeeded")));
                await OnReadConfigurationAsyncCommand(cancellationToken);
            }
        }

        /// <summary>
        /// The dialog starts in the last configuration folder if it still exists, otherwise in the
        /// application's base directory, and the same setting is shared with the export command. A
        /// closed or cancelled dialog (false or null) ends the command. The chosen folder is saved
        /// before loading, so it is remembered even if the import then fails or is declined.
        /// </summary>
        private async Task OnReadConfigurationFromFileAsyncCommand(CancellationToken cancellationToken)
        {
            var initDir = Settings.Default.SavedConfigLastUsedDir;
            if (string.IsNullOrEmpty(initDir) || !Directory.Exists(initDir))
                initDir = AppDomain.CurrentDomain.BaseDirectory;
            OpenFileDialogAdapter dialog = OpenFileDialogAdapter.Create(initDir, "TCP (*.cfg)|*.cfg|Configuration (*.config)|*.config");
            bool? result = dialog.ShowDialog();

            if (result == false || result == null)
            {
                return;
            }
            string dir = Path.GetDirectoryName(dialog.FileName);
            if (!string.IsNullOrEmpty(dir))
            {
                Settings.Default.SavedConfigLastUsedDir = dir;
                Settings.Default.Save();
            }
            
            await OnReadConfigurationFromFileInternal(dialog.FileName, cancellationToken);
        }
        
        /// <summary>
        /// Imports a parameter file into PropertyVault; it serves the dialog command and both
        /// default-loading methods. The file must exist and the provider must supply a
        /// configuration to compare against. The file is then parsed according to its extension,
        /// the user confirms any version or hardware mismatch, and an optional keyword exchange
        /// runs before the values are applied.
        /// </summary>
        public async Task OnReadConfigurationFromFileInternal(string filePath, CancellationToken cancellationToken)
        {
            if (!File.Exists(filePath))
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.file_not_exist", null, "File do not exist")));
                return;
            }

            Result<Configuration.Generator.Shared.XmlModels.Configuration> configuration = _configurationProvider.Provide();
            if (configuration.IsFailure)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.file_load_error", null, "Failed to load configuration file")));
                return;
            }

            // Takes the text after the last dot. With no dot, LastIndexOf returns -1 and the whole
            // path is used. Any extension other than "config", in any letter case, goes to the
            // semicolon parser.
            var extension = filePath.Substring(filePath.LastIndexOf('.') + 1);
            
            // For a path such as C:\my.dir\settings with no extension, the extension is
            // "dir\settings", which is not "config", so the semicolon parser is used; a name
            // ending in .CONFIG goes to the XML deserializer.
            Result<ConfigurationPortation> portationResult = string.Equals(extension, "config", StringComparison.OrdinalIgnoreCase) 
                ? FileStore.Instance.XmlDeserialize<ConfigurationPortation>(filePath, true) 
                : FileStore.Instance.SemiColonSeparatedDeserialize(filePath, true);
            
            if (portationResult.IsFailure)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.file_load_error", null, "Failed to load configuration file")));
                return;
            }

            //Check the version numbers
            if (!VersionExtensions
                .IsLowerOrEqualThan(portationResult.Value.Version, configuration.Value.Version!, true, true))
            {
                // Declining stops the import here, before the keyword step or the vault are
                // touched.
                var input = await _awaitableCallBackNotification.Start(NotificationType.YesNo,"Configuration file version do not match current configuration. Some parameters might not be loaded. Continue?",
                        "Configuration mismatch");
            
                if (input.IsFailure)
                {
                    return;
                }
            }
            
            //Check the hw version numbers
            if (!string.Equals(portationResult.Value.HwVersion, configuration.Value.HwVersion, StringComparison.Ordinal))
            {
                // The hardware comparison is ordinal and case-sensitive, so values such as "A1"
                // and "a1" count as a mismatch and trigger this prompt.
                var input = await _awaitableCallBackNotification.Start(NotificationType.YesNo,"Configuration file hardware version do not match current configuration. Some parameters might not be loaded. Continue?",
                        "Hardware mismatch");

                if (input.IsFailure)
                {
                    return;
                }
            }
            
            // The finally block raises CommandRunning false on every exit from this try, including
            // exceptions thrown during the keyword exchange before the running flag was raised.
            try
            {
                //Skip setting keyword if the configuration has no keyword.
                if (configuration.Value.Keyword != null)
                {
                    // The keyword is stored in the file as an ordinary parameter, found by the
                    // configuration's keyword ParameterId; FirstOrDefault takes the first match
                    // and yields null when the file has none.
                    var keywordIdPair =
                        portationResult.Value.ConfigurationPortationItems.FirstOrDefault(x =>
                            x.Id == configuration.Value.Keyword.ParameterId);
                    //Check that keyword is not empty, if it is then don't change keyword.
                    if (keywordIdPair != null && !string.IsNullOrEmpty(keywordIdPair.Value) &&
                        _currentDevice is { Initialized: true, Connected: true })
                    {
                        if (!string.Equals(_currentDevice.Keyword, keywordIdPair.Value, StringComparison.Ordinal))
                        {
                            //Show * as keychars, so user won't be able to see the keyword
                            string starKeyword = new('*', keywordIdPair.Value.Length);
                            // The wording depends on whether the device already has a keyword, and
                            // the value is masked by length only: a six-character keyword shows as
                            // ******.
                            var displayMessage = string.IsNullOrEmpty(_currentDevice.Keyword)
                                ? $"Currently device does not have keyword set.\nDo you want to set new keyword \"{starKeyword}\"?"
                                : $"Configuration file keyword does not match current keyword set on device.\nDo want to set new keyword \"{starKeyword}\" ?";
                            //Ask user for permission
                            var input = await _awaitableCallBackNotification.Start(NotificationType.YesNo, displayMessage, "Keyword mismatch");
                            // With no current keyword, SetKeyword receives the new keyword twice;
                            // otherwise ChangeKeyword needs the old one. Each success is broadcast
                            // as its own event. A declined prompt or a failed keyword call does
                            // not stop the import, and the file's values are still applied
                            // afterwards.
                            if (input.IsSuccess)
                            {
                                //Send new Keyword to device
                                if (string.IsNullOrEmpty(_currentDevice.Keyword))
                                    await _commandExecutor.SetKeyword(keywordIdPair.Value, keywordIdPair.Value, cancellationToken)
                                        .OnSuccess(x => Messenger.Instance.Send(new KeywordSetEventArgs(x)));
                                else
                                    await _commandExecutor
                                        .ChangeKeyword(_currentDevice.Keyword, keywordIdPair.Value, cancellationToken)
                                        .OnSuccess(x => Messenger.Instance.Send(new KeywordChangedEventArgs(x)));
                            }
                        }
                    }
                }

                CommandRunning?.Invoke(this, true);
                // SetProperties returns its result synchronously; only on success are the file
                // event and the success message raised, and a failure produces no message here.
                PropertyVault.Default.SetProperties(portationResult.Value)
                    .OnSuccess(() =>
                    {
                        OnReadConfigurationFromFile?.Invoke(this, EventArgs.Empty);

                        Messenger.Instance.Send(MessageNotificationEventArgs.Success(LanguageDictionary.Current.Translate("notification.parameters_loaded_file", null, "Parameters loaded from file")));
                    });
            }
            finally
            {
                CommandRunning?.Invoke(this, false);
            }
        }

        /// <summary>
        /// Uses the same validation gate as the device store and offers only the .cfg format. The
        /// folder setting is shared with imports. The provider's configuration and the chosen path
        /// go to the executor; only a failed result is reported, and success is silent.
        /// </summary>
        private async Task OnStoreConfigurationToFileAsyncCommand(CancellationToken cancellationToken)
        {
            //Current viewmodel must be valid (no errors found)
            if (!CurrentViewModelIsValid())
            {
                return;
            }

            var initialDirectory = Settings.Default.SavedConfigLastUsedDir;
            if (string.IsNullOrEmpty(initialDirectory) || !Directory.Exists(initialDirectory))
                initialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            SaveFileDialog dialog = new() { InitialDirectory = initialDirectory, Filter = "TCP (*.cfg)|*.cfg" };
            bool? result = dialog.ShowDialog();

            if (result == false || result == null)
            {
                return;
            }
            string dir = Path.GetDirectoryName(dialog.FileName);
            if (!string.IsNullOrEmpty(dir))
            {
                Settings.Default.SavedConfigLastUsedDir = dir;
                Settings.Default.Save();
            }

            var configResult = _configurationProvider.Provide();
            if ((await _commandExecutor.OnStoreConfigurationToFileAsyncCommand(configResult, dialog.FileName, cancellationToken)).IsFailure)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.conf_save_error", null, "Failed to save configuration")));
            }
        }

        /// <summary>
        /// Remembers its own folder, kept apart from configuration files. The picker offers the
        /// .bin option only when the device reports the BleFwUpdate feature. The folder is saved
        /// before the confirmation prompt. After the user confirms, OnFirmwareUpdate carries the
        /// chosen path, and any transfer is left to its subscribers.
        /// </summary>
        private async Task OnUpdateFirmwareAsyncCommand(CancellationToken token)
        {
            var initDir = Settings.Default.FirmwareLastUsedDir;
            if (string.IsNullOrEmpty(initDir) || !Directory.Exists(initDir))
                initDir = AppDomain.CurrentDomain.BaseDirectory;
            string filter = _currentDevice.FwHwFeatures.HasFeature(HwFeatures.BleFwUpdate) ? "Firmware (*.e.XIM)|*.e.XIM|BlueNRG firmware (*.bin)|*.bin" : "Firmware (*.e.XIM)|*.e.XIM";
            OpenFileDialogAdapter dialog = OpenFileDialogAdapter.Create(initDir, filter);
            var result = dialog.ShowDialog();

            if (result == false || result == null)
            {
                return;
            }
            
            string dir = Path.GetDirectoryName(dialog.FileName);
            if (!string.IsNullOrEmpty(dir))
            {
                Settings.Default.FirmwareLastUsedDir = dir;
                Settings.Default.Save();
            }
            
            var confirmation = await _awaitableCallBackNotification.Start(NotificationType.YesNo, "Do you really want to update firmware?", "Firmware update");
            if (confirmation.IsFailure)
            {
                return;
            }

            OnFirmwareUpdate(this, new FirmwareUpdateEventArgs(dialog.FileName));
        }

        /// <summary>
        /// Anything but a confirmed dialog does nothing. When the device reports
        /// RecordsDeleteSupported, the user's answer decides the last argument of the read call,
        /// which asks whether records are deleted after reading. The outcome is shown either as a
        /// fixed success text or as the executor's error text.
        /// </summary>
        private async Task OnReadRecordsToFileAsyncCommand(CancellationToken token)
        {
            Result readResult;
            SaveFileDialog saveFileDialog = new()
            {
                Title = "Save records to file", Filter = "Records file (*.bin)|*.bin"
            };

            bool? saveFileDialogResult = saveFileDialog.ShowDialog();

            if (saveFileDialogResult is true)
            {             
                if (_currentDevice.StatusProtocolFeatures.HasFlag(StatusProtocolFeatures.RecordsDeleteSupported))
                {
                    var deleteResult = await _awaitableCallBackNotification.Start(NotificationType.YesNo, "Do you wish do delete all records afterwards?", "Record deletion");
                    if (deleteResult.IsSuccess)
                    {
                        readResult = await _commandExecutor.OnReadRecordsAsyncCommand(new FileInfo(saveFileDialog.FileName), token, true);
                    }
                    else
                    {
                        readResult = await _commandExecutor.OnReadRecordsAsyncCommand(new FileInfo(saveFileDialog.FileName), token, false);
                    }
                }
                else
                {
                    readResult = await _commandExecutor.OnReadRecordsAsyncCommand(new FileInfo(saveFileDialog.FileName), token, true);
                }

                Messenger.Instance.Send(readResult.IsSuccess ? MessageNotificationEventArgs.Success("Records read successfully.") : MessageNotificationEventArgs.Failure(readResult.Error));
            }
        }

        /// <summary>
        /// Only confirms and raises OnReboot with the Starting state; no device command is sent
        /// from this handler.
        /// </summary>
        private async Task OnRebootDeviceAsyncCommand(CancellationToken cancellationToken)
        {
            var result = await _awaitableCallBackNotification.Start(NotificationType.YesNo, "Are you sure you want to reboot device now?", "Reboot device");
            if (result.IsFailure)
            {
                return;
            }

            this.OnReboot(this, new RebootEventArgs(DeviceRebootState.Starting));
        }
        
        /// <summary>
        /// Clears both the stored values and the dependency list of the shared vault.
        /// </summary>
        public void CleanPropertyVault()
        {
            PropertyVault.Default.Clear();
            PropertyVault.Default.ClearDependenciesList();
        }

        /// <summary>
        /// Acts as the gate for both store commands. Without a ViewModelLocator it returns false
        /// and shows no message. A DeviceInternalStatusesViewModel is checked for its own errors
        /// and for those of its Tst100LockViewModel, which is skipped when null. Every view model
        /// is then checked for HasErrors. The first error found sends the invalid-values message
        /// and returns false, so each call shows at most one message.
        /// </summary>
        private bool CurrentViewModelIsValid()
        {
            var locator = ResourceLocator.Find<ViewModelLocator>(nameof(ViewModelLocator), false);
            if (locator == null)
            {
                return false;
            }

            var currentViewModel = locator.CurrentViewModel;
            if (currentViewModel is DeviceInternalStatusesViewModel statusVm)
            {
                if (statusVm.HasErrors)
                {
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.invalid_values", null, "Invalid values are set")));
                    return false;
                }
                if (statusVm.Tst100LockViewModel is { HasErrors: true })
                {
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.invalid_values", null, "Invalid values are set")));
                    return false;
                }
            }
            if (currentViewModel.HasErrors)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.invalid_values", null, "Invalid values are set")));
                return false;
            }

            return true;
        }
    }
}

/*
 * Runs the wizard screen that discovers devices on ports, connects to one, runs the keyword,
 * unlock and ICCID-binding checks, and switches between home, offline and online views. Messenger
 * handlers feed the flow: port arrival probes a port and adds a ConnectedDevice, port removal can
 * lead to a reconnect prompt, and firmware events trigger a reconnect after flashing. The flags
 * _firmwareUpdating, _isReconnectingAfterFlashing and _isReconnecting tie these handlers to the
 * connect path. Per-port locks in Locks.Default are taken when a COM port is probed or connected.
 * They are released on failure, when the user goes offline, or when an Online COM session is
 * disconnected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using NORBETRA.Configurator.Branding;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.Startup;
using NORBETRA.Configurator.Utils;
using NORBETRA.Portation;
using log4net;
using SerialPortWrapper;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using Jalterex.Wpf.Localization;
using UI.Core;
using UI.Core.Communication;
using UI.Core.Communication.Events;
using UI.Core.Communication.Events.Notification;
using UI.Core.Communication.Requests;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.Device.CurrentDeviceUpdateService.EventArgs;
using UI.Core.DiscoveringServices.Events;
using UI.Core.EventMessenger;
using UI.Core.Events;
using UI.Core.Factory;
using UI.Core.Helpers.Extensions;
using UI.Core.Helpers.Firmware;
using ConfigurationType = UI.Core.Conventions.ConfigurationType;
using System.Globalization;
using DeviceExceptionalFeatures = UI.Core.Communication.DeviceExceptionalFeatures;
using System.Windows.Input;
using System.Windows;
using System.Security.AccessControl;
using Microsoft.Win32;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;

using Configuration.Generator;
using Configuration.Generator.Exceptions;
using Configuration.Generator.Shared.XmlModels;
using Configuration.Generator.Xml;
using UI.Core.Communication.Responses;
using UI.Core.Helpers.Enums;
using Unity;

namespace NORBETRA.Configurator.ConfiguratorWizard
{
    /// <summary>
    /// Callers choose which one runs: ConnectAsyncCommand passes a ConnectedDevice, SetOfflineView
    /// passes a group name and SetOfflineConfiguration passes a configuration identity.
    /// </summary>
    public class ConfiguratorWizardViewModel : ViewModel
    {
        private readonly ILog _log;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly ICommunication _commandExecutor;
        private readonly IOpenConfiguration _openConfiguration;
        private readonly IApplyBrand _applyBrand;

        private readonly CurrentDevice _currentDevice;

        /// <summary>
        /// Number of attempts, made one after another with no delay, to read the status-transfer
        /// protocol features parameter before the ICCID check gives up.
        /// </summary>
        private const int GetStatusTransferRetryCount = 2;

        /// <summary>
        /// Set while an unlock prompt raised by OnIccidStatusChanged is open, so further Locked
        /// notifications do not stack a second prompt.
        /// </summary>
        private bool _isIccidUnlocking;
        /// <summary>
        /// True from the Initializing firmware event until the final End. While it is set, a
        /// removed port does not go through PortDisconnected. The current device's port reappearing
        /// then emits the End event.
        /// </summary>
        private bool _firmwareUpdating;
        /// <summary>
        /// Makes the first End after a TwoStages event be ignored, so the reconnect waits for the
        /// End of the second stage.
        /// </summary>
        private bool _firmwareTwoStagesUpdating;
        /// <summary>
        /// Set just before the post-flash reconnect so that connect does not try to lock the port
        /// again. OnConnectAsyncCommand clears it after making its lock decision.
        /// </summary>
        private bool _isReconnectingAfterFlashing;
        /// <summary>
        /// Set before reconnecting after a lost port so that connect skips TryLockPort once. It is
        /// cleared alongside _isReconnectingAfterFlashing.
        /// </summary>
        private bool _isReconnecting;

        private ConfiguratorWizardViews _currentView;
        public ConfiguratorWizardViews CurrentView
        {
            get => _currentView;
            set => SetProperty(ref _currentView, value);
        }

        private ConfiguratorWizardModel _configuratorWizardModel;
        public ConfiguratorWizardModel ConfiguratorWizardModel
        {
            get => _configuratorWizardModel;
            set => SetProperty(ref _configuratorWizardModel, value);
        }

        public IAsyncCommand ConnectAsyncCommand { get; }
        public IAsyncCommand DisconnectAsyncCommand { get; }
        public IAsyncCommand SetOfflineView { get; }
        public IAsyncCommand SetOfflineGroupView { get; }
        public IAsyncCommand SetHomeView { get; }
        public IAsyncCommand SetOfflineConfiguration { get; }
        public IAsyncCommand OpenConfigurationFile { get; }
        public RelayCommand<string> NavigateToUrl { get; }


        /// <summary>
        /// The model must exist before the HOME group and hardware groups are added to it.
        /// Subscriptions come last, so no handler runs against a half-built view model.
        /// </summary>
        public ConfiguratorWizardViewModel()
        {
            _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            _currentDevice = ResourceLocator.Find<CurrentDevice>(nameof(CurrentDevice));
            _commandExecutor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor));

            _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();
            _openConfiguration = DependencyFactory.Container.Resolve<IOpenConfiguration>();
            _applyBrand = DependencyFactory.Container.Resolve<IApplyBrand>();

            ConfiguratorWizardModel = new ConfiguratorWizardModel();

            ConnectAsyncCommand = new AsyncCommand<ConnectedDevice>(OnConnectAsyncCommand);
            DisconnectAsyncCommand = new AsyncCommand(OnDisconnectAsyncCommand);
            SetOfflineView = new AsyncCommand<string>(OnSetOfflineView);
            SetOfflineGroupView = new AsyncCommand(OnSetOfflineGroupView);
            SetHomeView = new AsyncCommand(OnSetHomeView);
            SetOfflineConfiguration = new AsyncCommand<Guid>(OnSetOfflineConfiguration);
            OpenConfigurationFile = new AsyncCommand(OnOpenConfigurationFile);
            NavigateToUrl = new RelayCommand<string>(OnNavigateToUrl);

            // Placeholder group with no versions, added first so it sits ahead of every hardware
            // group in OfflineConfigurations.
            ConfiguratorWizardModel.OfflineConfigurations.Add(new OfflineConfigurationGroup("HOME", string.Empty, Enumerable.Empty<ExistingConfigurationVersion>()));

            LoadDefaultOfflineConfigurations();

            // Subscriptions are keyed by this view model's type.
            Messenger.Instance.Subscribe<PortChangedEventArgs>(GetType(), OnPortChanged);
            Messenger.Instance.Subscribe<FirmwareUpdatedEventArgs>(GetType(), OnFirmwareUpdatedEvent);
            Messenger.Instance.Subscribe<DiscoveringEventArgs>(GetType(), OnDiscoveringStateChanged);
            Messenger.Instance.Subscribe<RebootEventArgs>(GetType(), OnRebootStateChanged);
            Messenger.Instance.Subscribe<IccidStatusChangedEventArgs>(GetType(), OnIccidStatusChanged);

            _currentDevice.PropertyChanged += CurrentDevice_PropertyChanged;

            CurrentView = ConfiguratorWizardViews.Home;
        }

        /// <summary>
        /// UseShellExecute lets the operating system open the URL with its registered handler. Any
        /// launch failure is swallowed, so a bad URL simply does nothing.
        /// </summary>
        private void OnNavigateToUrl(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception)
            {
            } 
        }

        /// <summary>
        /// Reacts only while a device is connected and no prompt from this handler is already open.
        /// Only Locked and ForceLocked statuses raise the unlock prompt.
        /// </summary>
        private void OnIccidStatusChanged(IccidStatusChangedEventArgs args)
        {
            if (_currentDevice.Connected && !_isIccidUnlocking)
            {
                if (args.IccidBindStatus == IccidBindStatus.Locked ||  args.IccidBindStatus == IccidBindStatus.ForceLocked)
                {
                    _isIccidUnlocking = true;

                    // The async lambda runs as a fire-and-forget delegate on the UI dispatcher, so
                    // Invoke returns at its first await. _isIccidUnlocking stays true until the
                    // lambda finishes on any branch.
                    Application.Current.Dispatcher.Invoke(async ()=>
                    {
                        _isIccidUnlocking = true;

                        // A failed prompt shows a translated error and disconnects. A prompt the
                        // user declines only logs and disconnects.
                        Result<bool> userResult = await IccidBindingHelper.AskToUnlock(CancellationToken.None);

                        if (userResult.IsFailure)
                        {
                            _log.Error(userResult.Error);

                            Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("messages.iccid_to_failed_unlock_device", null, "Failed to unlock device")));

                            await OnDisconnectAsyncCommand(default);

                            _isIccidUnlocking = false;

                            return;
                        }

                        if (!userResult.Value)
                        {
                            _log.Error("User pressed canceled unlock");

                            await OnDisconnectAsyncCommand(default);

                            _isIccidUnlocking = false;

                            return;
                        }

                        _log.Info("The device has been unbind/unlocked.");

                        _isIccidUnlocking = false;
                    });
                }
            }
        }

        /// <summary>
        /// Only DeviceInfoUpdateRequired causes a reconnect, to the current device's port. If that
        /// port has no entry in ConnectedDevices, connect logs an error and sets the configuration
        /// type to NotSet.
        /// </summary>
        private async void OnRebootStateChanged(RebootEventArgs args)
        {
            if (args.State.Equals(DeviceRebootState.DeviceInfoUpdateRequired))
            {
                await ConnectByPort(_currentDevice.Port, default);
            }
        }

        /// <summary>
        /// No await occurs here, so the whole method runs synchronously on the caller. A branded
        /// configuration path, when set, is opened directly and the file dialog is skipped.
        /// </summary>
        private async Task OnOpenConfigurationFile(CancellationToken token)
        {
           
                if (!string.IsNullOrEmpty(_applyBrand.ConfigurationFilePath))
                {
                    _openConfiguration.OpenConfigurationFile(_applyBrand.ConfigurationFilePath, _currentDevice);
                }
                else
                {
                    // Falls back to the application base directory when the remembered directory
                    // is unset or no longer exists.
                    string dir = Properties.Settings.Default.SavedConfigLastUsedDir;
                    if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                    {
                        dir = AppDomain.CurrentDomain.BaseDirectory;
                    }

                    var openFileDialog = OpenFileDialogAdapter.Create(dir, "TCP (*.cfg)|*.cfg|Configuration (*.config)|*.config");
                    
                    bool? result = openFileDialog.ShowDialog();

                        // ShowDialog returns null or false when the user closes or cancels the
                        // dialog, and then nothing is opened.
                        if (result == null || result == false)
                  
                        {
                            return;
                        }

                        _openConfiguration.OpenConfigurationFile(openFileDialog.FileName, _currentDevice);
                }
            
        }

        /// <summary>
        /// Appends one group per available hardware type, in that type list's order, holding that
        /// type's existing versions. Types with no versions are skipped. Example: versions with
        /// FmType A, A, B and hardware list B, C, A give groups B (one version) then A (two), with
        /// C skipped. Nothing is added when AvailableHardwareTypes is null. Each call appends again
        /// without clearing.
        /// </summary>
        public void LoadDefaultOfflineConfigurations()
        {
            var groupedConfigurationCollection = _configurationProvider.ExistingConfigurationVersions
                .GroupBy(x => x.FmType).ToList();

            if (_configurationProvider.AvailableHardwareTypes == null)
                return;

            foreach (var hardware in _configurationProvider.AvailableHardwareTypes)
            {
                var typeToAdd = groupedConfigurationCollection.FirstOrDefault(x => x.Key == hardware.FmType);
                if (typeToAdd != null)
                {
                    ConfiguratorWizardModel.OfflineConfigurations.Add(new OfflineConfigurationGroup(hardware.FmType, hardware.WikiUrl, typeToAdd));
                }
            }
        }

        /// <summary>
        /// Only a change of ConfigurationType matters here. Becoming NotSet triggers a full
        /// disconnect, which itself returns early if the current device is not initialized.
        /// </summary>
        private async void CurrentDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.Equals(e.PropertyName, nameof(CurrentDevice.ConfigurationType), StringComparison.Ordinal))
                return;

            if (_currentDevice.ConfigurationType == ConfigurationType.NotSet)
            {
                await OnDisconnectAsyncCommand(default);
            }
        }

        /// <summary>
        /// Shows or hides the refresh spinner for the reporting connection type while discovery is
        /// running.
        /// </summary>
        private void OnDiscoveringStateChanged(DiscoveringEventArgs args)
        {
            ConfiguratorWizardModel.SetShowRefreshProgress(args.ConnectionType, args.DiscoveringState == DiscoveringState.Running);
        }

        /// <summary>
        /// Example sequence: Initializing, TwoStages, End (ignored, flag cleared), End
        /// (reconnects). A single-stage flash reconnects on its first End.
        /// </summary>
        private async void OnFirmwareUpdatedEvent(FirmwareUpdatedEventArgs args)
        {
            switch (args.State)
            {
                case FirmwareUpdateState.Initializing:
                    _firmwareUpdating = true;
                    break;
                case FirmwareUpdateState.TwoStages:
                    _firmwareTwoStagesUpdating = true;
                    break;
                case FirmwareUpdateState.End:

                    //if second stage is running, do not update the device yet
                    if (_firmwareTwoStagesUpdating)
                    {
                        _firmwareTwoStagesUpdating = false;
                        return;
                    }

                    // _firmwareUpdating is cleared only here, so a two-stage flash stays in
                    // flashing mode across its first End.
                    var cancellationToken = default(CancellationToken);

                    _firmwareUpdating = false;
                    _isReconnectingAfterFlashing = true;

                    // Battery-only devices are given five seconds before the reconnect attempt.
                    if (_currentDevice.WorksFromBatteryOnly)
                    {
                        await Task.Delay(5000, cancellationToken);
                    }

                    await ConnectByPort(_currentDevice.Port, cancellationToken);
                    break;
            }
        }

        /// <summary>
        /// An async void handler cannot surface exceptions to the messenger, so they are logged
        /// here instead.
        /// </summary>
        private async void OnPortChanged(PortChangedEventArgs args)
        {
            try
            {
                switch (args.State)
                {
                    case PortState.Arrived:
                        await HandlePortArrival(args);
                        break;
                    case PortState.Removed:
                        await HandlePortRemoval(args);
                        break;
                }
            }
            catch (Exception exc)
            {
                _log.Error("OnPortChanged(...)", exc);
            }
        }

        /// <summary>
        /// Removes the first listed device with that exact port name. During flashing the current
        /// session is kept, because the port is expected to come back.
        /// </summary>
        private async Task HandlePortRemoval(PortChangedEventArgs args)
        {
            ConfiguratorWizardModel.ConnectedDevices
                .FirstOrDefault(x => string.Equals(x.Port, args.PortName, StringComparison.Ordinal))
                .IfNotNull(x => ConfiguratorWizardModel.ConnectedDevices.Remove(x));

            if (!_firmwareUpdating)
            {
                await PortDisconnected(args.PortName).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// For a COM port, the lock is held only for the duration of the probe and is always
        /// released in the finally block. If the lock cannot be taken, the arrival is ignored and
        /// no Ok or Invalid event is sent.
        /// </summary>
        private async Task HandlePortArrival(PortChangedEventArgs args)
        {
            if (args.ConnectionType == ConnectionType.Com)
            {
                if (!await AcquirePortLock(args).ConfigureAwait(false))
                    return;
            }

            try
            {
                // A reply without InfoAvailable is treated as a failure and reported with
                // InvalidPortEventArgs.
                await _commandExecutor
                    .OnGetDeviceInfoFromPort(args.PortName, args.ConnectionType)
                    .Ensure(info => info.InfoAvailable, "No info")
                    .OnSuccess(info =>
                    {
                        CreateBaseDeviceModel(args, info);

                        // During flashing, the reappearance of the current device's port is what
                        // produces the End event that drives the post-flash reconnect.
                        if (_firmwareUpdating && string.Equals(_currentDevice.Port, args.PortName, StringComparison.Ordinal))
                        {
                            Messenger.Instance.Send(new FirmwareUpdatedEventArgs(args.PortName, FirmwareUpdateState.End));
                        }

                        Messenger.Instance.Send(new OkPortEventArgs(args.PortName, args.ConnectionType));
                    })
                    .OnFailure(() =>
                    {
                        Messenger.Instance.Send(new InvalidPortEventArgs(args.PortName, args.ConnectionType));
                    });
            }
            finally
            {
                if (args.ConnectionType == ConnectionType.Com)
                {
                    Locks.Default.Release(args.PortName);
                }
            }
        }

        /// <summary>
        /// The device is listed even when no supported configuration matches its version, hardware
        /// and spec. In that case it gets a null configuration and a warning is logged.
        /// </summary>
        private void CreateBaseDeviceModel(PortChangedEventArgs args, DeviceInfo info)
        {
            _configurationProvider.GetSupportedConfigurationVersion(info.ConfigurationVersion, info.HwVersion, info.SpecId)
                .OnBoth(config =>
                {
                    if (config.IsFailure)
                    {
                        _log.WarnFormat("Version: {0}, HW: {1}, Spec: #{2} Error: {3}", info.ConfigurationVersion, info.HwVersion, info.SpecId, config.Error);
                    }

                    var device = ConnectedDevice.Create(args.PortName, args.ConnectionType, info, config.IsFailure ? null : config.Value);
                    ConfiguratorWizardModel.ConnectedDevices.Add(device);
                    return device;
                });
        }

        /// <summary>
        /// Makes 5 non-blocking tries with a 1 s pause after each miss, about 5 s at worst.
        /// Example: if the port is held for 2.5 s, tries at 0, 1 and 2 s fail and the try at about
        /// 3 s succeeds.
        /// </summary>
        private static async Task<bool> AcquirePortLock(PortChangedEventArgs args)
        {
            var isPortSuccessfullyTaken = false;

            for (int i = 0; i < 5; i++)
            {
                if (Locks.Default.Acquire(args.PortName, 0))
                {
                    isPortSuccessfullyTaken = true;
                    break;
                }

                await Task.Delay(1000).ConfigureAwait(false);
            }

            return isPortSuccessfullyTaken;
        }

        /// <summary>
        /// Only InvalidConfigurationException is caught and shown. A failed Result from
        /// SetCurrentConfigurationByIdentity just skips initialization without a message.
        /// </summary>
        public async Task OnSetOfflineConfiguration(Guid configurationIdentity, CancellationToken cancellationToken)
        {

            bool specCombinationPressed = false;

            try
            {
                // The left Ctrl, Shift and Alt keys are sampled once, at the start of the command.
                if(Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftAlt))
                {
                     specCombinationPressed = true;
                }

                await Task.FromResult(_configurationProvider.SetCurrentConfigurationByIdentity(configurationIdentity, _currentDevice.FwHwFeatures, _currentDevice.HardwareInfo)
                    .OnSuccess(configuration =>
                    {
                        _currentDevice.InitializeOffline(configuration);
                        _currentDevice.SetConfigurationTypeOffline();
                    }));

                // With the key combination held, the provided configuration is written to
                // Configuration.xml in the current working directory, replacing any existing file.
                if(specCombinationPressed)
                {
                    var result = _configurationProvider.Provide();

                    if (File.Exists("Configuration.xml"))
                    {
                        File.Delete("Configuration.xml");
                    }

                    FileStore.Instance.XmlSerialize(result.Value, "Configuration.xml", false);
                }
            }
            catch (InvalidConfigurationException exc)
            {
                _log.Error("Invalid configuration error.", exc);

                if (exc.HasInvalidElement)
                {
                    _log.Error("Invalid element: " + exc.InvalidElement);
                }

                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.invalid_configuration", null, "Invalid configuration error") + ". " + exc.Message));
            }
        }

        /// <summary>
        /// The one-millisecond delay yields first and throws if the token is already cancelled,
        /// before any list is touched.
        /// </summary>
        public async Task OnSetOfflineView(string groupName, CancellationToken cancellationToken)
        {
            await Task.Delay(1, cancellationToken);

            ConfiguratorWizardModel.SelectedOfflineConfigurations.Clear();
            ConfiguratorWizardModel.SelectedOfflineSpecIdConfigurations.Clear();
            // A HOME entry always heads SelectedOfflineConfigurations.
            ConfiguratorWizardModel.SelectedOfflineConfigurations.Add(new ExistingConfigurationVersion
            {
                HardwareVersion = new HardwareVersion("HOME")
            });

            // This deferred query is re-run on each enumeration, but it yields the same version
            // objects from the groups, so IsConnected marks set in one pass are seen by the later
            // passes. Versions are sorted newest first, and a SoftwareVersion that Version.Parse
            // rejects makes this throw when enumerated.
            var offlineConfigurations = ConfiguratorWizardModel.OfflineConfigurations
                .Where(x => string.Equals(x.Type, groupName, StringComparison.Ordinal))
                .SelectMany(x => x.OfflineCollection)
                .OrderByDescending(x => Version.Parse(x.SoftwareVersion));

            // Marks from an earlier visit are cleared first, so a pulled device's version loses its mark.
            foreach (ExistingConfigurationVersion version in offlineConfigurations)
            {
                version.IsConnected = false;
            }

            foreach (ConnectedDevice connectedDevice in ConfiguratorWizardModel.ConnectedDevices)
            {
                // A version is marked only when its software version, FmType and Key all match a
                // listed device. Only the first match is marked for each device.
                ExistingConfigurationVersion connectedVersion = offlineConfigurations.FirstOrDefault(x => x.SoftwareVersion == connectedDevice.SupportedVersion && x.FmType == connectedDevice.FmType && x.Key == connectedDevice.Key);

                if(connectedVersion != null)
                {
                    connectedVersion.IsConnected = true;
                }
            }


            // OrderBy is stable, so connected versions come first and each part keeps the
            // newest-first order. Example: 3.1, 2.0 (connected), 1.5 become 2.0, 3.1, 1.5.
            // Versions with a Key go to the spec-id list.
            foreach (ExistingConfigurationVersion item in offlineConfigurations.OrderBy(x => !x.IsConnected))
            {
                if (item.Key != null)
                {
                    ConfiguratorWizardModel.SelectedOfflineSpecIdConfigurations.Add(item);
                    continue;
                }

                ConfiguratorWizardModel.SelectedOfflineConfigurations.Add(item);
            }

            CurrentView = ConfiguratorWizardViews.Offline;
        }

        /// <summary>
        /// Both view switches return an already completed task.
        /// </summary>
        private Task OnSetOfflineGroupView(CancellationToken cancellationToken)
        {
            CurrentView = ConfiguratorWizardViews.OfflineGroup;
            return Task.FromResult(0);
        }

        private Task OnSetHomeView(CancellationToken cancellationToken)
        {
            CurrentView = ConfiguratorWizardViews.Home;
            return Task.FromResult(0);
        }

        /// <summary>
        /// A port with no listed device passes null on, and connect then resets the configuration
        /// type to NotSet.
        /// </summary>
        private async Task ConnectByPort(string port, CancellationToken cancellationToken)
        {
            ConnectedDevice device = ConfiguratorWizardModel.ConnectedDevices.FirstOrDefault(x => string.Equals(x.Port, port, StringComparison.Ordinal));

            await OnConnectAsyncCommand(device, cancellationToken);
        }

        /// <summary>
        /// The order is: lock the port, refresh device info, set the configuration, reject
        /// unsupported devices, initialize online, check keyword or lock state, then run the ICCID
        /// check. Each early exit before the keyword branch gives back a lock it took.
        /// </summary>
        private async Task OnConnectAsyncCommand(ConnectedDevice device, CancellationToken cancellationToken)
        {
            if (device == null || string.IsNullOrWhiteSpace(device.Port))
            {
                _log.ErrorFormat("Device does not exist");
                _currentDevice.SetConfigurationTypeNotSet();
                return;
            }

            // A lock this connect takes is given back when the connect stops short of a session.
            bool portLockTaken = device.ConnectionType == ConnectionType.Com && !_isReconnectingAfterFlashing && !_isReconnecting;
            if (!TryLockPort(device))
                return;

            // The reconnect flags are cleared here, so each one exempts only a single connect from
            // locking.
            _isReconnectingAfterFlashing = false;
            _isReconnecting = false;

            _log.DebugFormat("Selected device on port {0}", device.Port);

            // Retries up to four times with pauses, so a device still booting after a reconnect
            // can answer.
            Result<DeviceInfo> res = await UpdateDeviceInfo(device, cancellationToken);

            if (res.IsFailure)
            {
                _log.ErrorFormat("Failed to update device info. {0}", res.Error);

                Messenger.Instance.Send(MessageNotificationEventArgs.Failure($"Failed to update device info. {res.Error}"));
                if (portLockTaken) Locks.Default.Release(device.Port);

                return;
            }

            if (!TrySetConfiguration(device))
            {
                if (portLockTaken) Locks.Default.Release(device.Port);
                return;
            }

            if (!device.Supported)
            {
                if (portLockTaken) Locks.Default.Release(device.Port);
                _currentDevice.SetConfigurationTypeNotSet();
                _currentView = ConfiguratorWizardViews.Home;
                return;
            }

            _currentDevice.InitializeOnline(device);

            // Keyword and unlock state is read fresh from the device, with updateStatus set. A
            // secured, unauthorized device goes to the unlock-code prompt if it is locked,
            // otherwise to the keyword prompt. On those two paths the port lock stays held and the
            // outcome is decided in the prompt callbacks.
            if (_currentDevice.KeywordSupported && !_currentDevice.Authorized)
            {
                Result<KeywordInfo> keyword = await _commandExecutor.GetKeywordStatus(_currentDevice.Port, updateStatus: true, cancellationToken);

                if (keyword.IsFailure)
                {
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("messages.failed_to_connect_to_device", null, "Failed to connect")));
                    if (portLockTaken) Locks.Default.Release(device.Port);

                    return;
                }

                KeywordInfo info = keyword.Value;

                if (info.IsSecured && !info.IsAuthorized)
                {
                    if (info.IsLocked)
                    {
                        await RequireUnlock(cancellationToken);
                    }
                    else
                    {
                        // Not awaited: it only posts the prompt, and the rest happens when the
                        // user answers.
                        RequireKeyword(info, cancellationToken);
                    }
                }
                else
                {
                    // On success the current device goes Online and the device update service is
                    // started. On failure only the communication layer is disconnected.
                    await AskToUnlockIccidIfNeeded(connectToDevice: true,
                        actionOnSuccess: async () =>
                        {
                            _currentDevice.SetConfigurationTypeOnline();
                            Messenger.Instance.Send(CurrentDeviceUpdateServiceHandlingStateChangedEventArgs.Run);
                        },
                        actionOnFailure: async () =>
                        {
                            await _commandExecutor.OnDisconnectAsyncCommand(cancellationToken);
                        },
                        cancellationToken);
                }
            }
            else
            {
                await AskToUnlockIccidIfNeeded(connectToDevice: true,
                   async () =>
                   {
                       _currentDevice.SetConfigurationTypeOnline();
                       Messenger.Instance.Send(CurrentDeviceUpdateServiceHandlingStateChangedEventArgs.Run);
                   },
                   async () =>
                   {
                       await _commandExecutor.OnDisconnectAsyncCommand(cancellationToken);
                   },
                   cancellationToken);
            }

        }

        /// <summary>
        /// connectToDevice opens the connection first, and if that fails only an error is shown,
        /// with neither callback run. Devices of the FMX64 and TAT families skip the check.
        /// Otherwise the protocol features decide whether ICCID binding applies. The bind status
        /// then decides whether the user must confirm an unlock.
        /// </summary>
        private async Task AskToUnlockIccidIfNeeded(bool connectToDevice, Func<Task> actionOnSuccess, Func<Task> actionOnFailure, CancellationToken cancellationToken)
        {
            if(connectToDevice)
            {
                var connectResult = await _commandExecutor.OnConnectAsyncCommand(cancellationToken, false);

                if (connectResult.IsFailure)
                {
                     Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("messages.failed_to_connect_to_device", null, "Failed to connect")));

                     return;
                }
            }

            if (_currentDevice.DeviceFeatures.GetFamily() == DeviceExceptionalFeatures.DeviceFamily.FMX64 || _currentDevice.DeviceFeatures.GetFamily() == DeviceExceptionalFeatures.DeviceFamily.TAT)
            {
                if (actionOnSuccess is not null)
                {
                    await actionOnSuccess();
                }

                return;
            }

            // result starts as default and is replaced on each attempt. With the count at 2, the
            // parameter is read at most twice.
            var maxRetries = GetStatusTransferRetryCount;
            var result = default(Result<AdvancedResponse>);

            //We need to check if whitelisting option is supported before trying to read it 
            //Check status transfer protocol features parameter first
            for (int nRetries = 0; nRetries < maxRetries; nRetries++)
            {
                result = await _commandExecutor.GetSingleParameterData((DeviceStatusParameterId)784, cancellationToken);

                if (result.IsSuccess)
                {
                    break;
                }
            }

            if (result.IsFailure)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("messages.failed_getting_status_transfer_protocol_features", null, "Failed to get status transfer protocol features")));
                
                if (actionOnFailure is not null)
                { 
                    await actionOnFailure();
                }

                return;
            }

            // The parsed parameter value is reinterpreted as the StatusProtocolFeatures flag set.
            var parsedData = SingleParameterDataResponseParser.GetValue(result.Value);

            if (parsedData.IsFailure)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(parsedData.Error));

                if (actionOnFailure is not null)
                {
                    await actionOnFailure();
                }

                return;
            }

            var statusTransferProtocolFeatures = (StatusProtocolFeatures)parsedData.Value;

            // Devices that do not advertise ICCID binding support go straight to the success path.
            if (!statusTransferProtocolFeatures.HasFlag(StatusProtocolFeatures.IccidBindingSupported))
            {
                if (actionOnSuccess is not null)
                {
                    await actionOnSuccess();
                }

                return;
            }
            
            Result<IccidBindStatus> iccidStatus = await GetIccidBindStatus(cancellationToken);

            if (iccidStatus.IsFailure)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(iccidStatus.Error));

                if (actionOnFailure is not null)
                {
                    await actionOnFailure();
                }

                return;
            }

            // The status is stored on the current device before deciding, so it is kept whatever
            // the user later chooses.
            _currentDevice.IccidBindStatus = iccidStatus.Value;

            // Bind, NotInitialized and BindInitializing need no user action. Any other status
            // falls through to the unlock prompt.
            if(iccidStatus.Value == IccidBindStatus.Bind || iccidStatus.Value == IccidBindStatus.NotInitialized || iccidStatus.Value == IccidBindStatus.BindInitializing)
            {
                if(actionOnSuccess is not null)
                {
                    await actionOnSuccess();
                }

                return;
            }

            Result<bool> userResult = await IccidBindingHelper.AskToUnlock(cancellationToken);

            if (userResult.IsFailure)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(userResult.Error));

                if (actionOnFailure is not null)
                {
                    await actionOnFailure();
                }

                return;
            }

            // Only an explicit true from the prompt counts as success. A decline runs
            // actionOnFailure.
            if (userResult.Value == true)
            {
                if (actionOnSuccess is not null)
                {
                    await actionOnSuccess();
                }

                return;
            }

            if (actionOnFailure is not null)
            {
                await actionOnFailure();
            }
        }



        /// <summary>
        /// Keeps the transport failure and the parse failure separate, each passed up as a failure
        /// of this result type.
        /// </summary>
        private async Task<Result<IccidBindStatus>> GetIccidBindStatus(CancellationToken cancellationToken)
        {
            Result<AdvancedResponse> response = await _commandExecutor.GetIccidBindStatus(cancellationToken);

            if (response.IsFailure)
            {       
                return Result.Fail<IccidBindStatus>(response.Error);
            }

            Result<IccidBindStatus> result = IccidBindStatusResponseParser.GetValue(response.Value);

            if (result.IsFailure)
            {
                return Result.Fail<IccidBindStatus>(result.Error);
            }

            return result;
        }

        /// <summary>
        /// Posts a keyword prompt showing the retries left, formatted with the invariant culture.
        /// Submitting reconnects, enters the keyword and then runs the ICCID check without
        /// connecting again, since this chain has just connected. Cancelling only shows a failure
        /// notification.
        /// </summary>
        private void RequireKeyword(KeywordInfo keywordInfo, CancellationToken cancellationToken)
        {
            Messenger.Instance.Send(CallbackNotificationEventArgs.Keyword(keywordInfo.RetryLeft.ToString(CultureInfo.InvariantCulture), async (string keyword) =>
            {
                await _commandExecutor.OnConnectAsyncCommand(cancellationToken, false)
                    .OnSuccess(() => _commandExecutor.EnterKeyword(keyword, cancellationToken))
                    .OnSuccess(async (info) =>
                    {
                        if (info.IsAuthorized)
                        {
                            await AskToUnlockIccidIfNeeded(
                                connectToDevice: false,
                                actionOnSuccess: async () =>
                                {
                                    // The keyword is kept only once the ICCID check has also
                                    // passed.
                                    _currentDevice.Keyword = keyword;
                                    _currentDevice.SetConfigurationTypeOnline();
                                    Messenger.Instance.Send(CurrentDeviceUpdateServiceHandlingStateChangedEventArgs.Run);
                                },
                                actionOnFailure: async () =>
                                {
                                    await _commandExecutor.OnDisconnectAsyncCommand(cancellationToken);
                                },
                                cancellationToken
                            );

                            return;
                        }

                        // A keyword the device does not authorize leaves the configuration type
                        // NotSet and drops the connection.
                        _currentDevice.SetConfigurationTypeNotSet();
                        Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Invalid keyword"));
                        await _commandExecutor.OnDisconnectAsyncCommand(cancellationToken);
                    })
                    .OnFailure(async () =>
                    {
                        Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Failed to login"));
                        await _commandExecutor.OnDisconnectAsyncCommand(cancellationToken);
                    });
            }, () =>
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.connect_fail", null, "Failed to connect")));
            }));
        }

        /// <summary>
        /// If the device returns no unlock code, no prompt is shown. The code is displayed with a
        /// submit callback and an empty cancel callback.
        /// </summary>
        private async Task RequireUnlock(CancellationToken cancellationToken)
        {
            await _commandExecutor.OnGetUnlockCode(_currentDevice.Port, cancellationToken).OnSuccess(unlockCode =>
            {
                Messenger.Instance.Send(CallbackNotificationEventArgs.Unlock(unlockCode, async (code) =>
                {
                    await _commandExecutor
                        .OnConnectAsyncCommand(cancellationToken, false)
                        .OnSuccess(() => _commandExecutor.UnlockDevice(code, cancellationToken))
                        .OnSuccess(async info =>
                        {
                            // After unlocking: secured and authorized goes on to the ICCID check,
                            // and secured with retries left falls back to the keyword prompt.
                            // Every other outcome is reported as an invalid unlock code and
                            // disconnects.
                            if (info.IsSecured)
                            {
                                if (info.IsAuthorized)
                                {
                                    await AskToUnlockIccidIfNeeded(
                                        connectToDevice: false,
                                        actionOnSuccess: async () =>
                                        {
                                            _currentDevice.SetConfigurationTypeOnline();
                                            Messenger.Instance.Send(CurrentDeviceUpdateServiceHandlingStateChangedEventArgs.Run);
                                        }, 
                                        actionOnFailure: async () =>
                                        {
                                            await _commandExecutor.OnDisconnectAsyncCommand(cancellationToken);
                                        },
                                        cancellationToken
                                    );

                                    return;
                                }

                                if (info.RetryLeft > 0)
                                {
                                    RequireKeyword(info, cancellationToken);
                                    return;
                                }
                            }
                            Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.invalid_unlock_code", null, "Invalid unlock code")));
                            await _commandExecutor.OnDisconnectAsyncCommand(cancellationToken);
                        })
                        .OnFailure(async () =>
                        {
                            Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.unlock_fail", null, "Failed to unlock")));
                            await _commandExecutor.OnDisconnectAsyncCommand(cancellationToken);
                        });
                }, () =>
                {
                }));
            });
        }

        /// <summary>
        /// Non-COM connections and reconnects return true without locking. Otherwise the method
        /// waits up to 200 ms for the port's lock and reports the port as busy if it stays taken.
        /// </summary>
        private bool TryLockPort(ConnectedDevice device)
        {
            if (device.ConnectionType != ConnectionType.Com || _isReconnectingAfterFlashing || _isReconnecting)
                return true;

            _log.Info("Occupying port by setting Mutex to wait state.");

            if (Locks.Default.Acquire(device.Port, 200))
                return true;

            _log.Error("Mutex timed out while waiting for port to be free. Device might already be connected in another instance of NORBETRA.Configurator");

            Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.already_connected", null, "Device is already connected")));

            return false;
        }

        /// <summary>
        /// Attempts 1 to 4 make four calls, with a 5 s pause after each failure, including the
        /// last. A request for cancellation returns the current failure at once, and a cancelled
        /// pause is swallowed so the loop reaches that check.
        /// </summary>
        private async Task<Result<DeviceInfo>> UpdateDeviceInfo(ConnectedDevice device, CancellationToken cancellationToken)
        {
            Result<DeviceInfo> result = Result.Fail<DeviceInfo>("Unknown error.");

            for (int attempt = 1; attempt < 5; attempt++)
            {
                result = await _commandExecutor
                    .OnGetDeviceInfoFromPort(device.Port, device.ConnectionType, cancellationToken)
                    .OnSuccess(deviceInfo =>
                    {
                        device.UpdateDeviceInfo(deviceInfo);

                        // Runs after device.UpdateDeviceInfo, so the device's ConfigurationVersion
                        // already reflects the new reply. Without a supported version, the
                        // device's configuration is set to null.
                        _configurationProvider.GetSupportedConfigurationVersion(device.ConfigurationVersion, deviceInfo.HwVersion, deviceInfo.SpecId)
                            .OnFailure(() => device.UpdateConfiguration(null))
                            .OnSuccess(device.UpdateConfiguration);

                        ConfiguratorWizardModel.UpdateConnectedDevices();
                    })
                    .ConfigureAwait(false);

                if (result.IsSuccess || cancellationToken.IsCancellationRequested)
                {
                    return result;
                }

                try
                {
                    await Task.Delay(5000, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
            }

            return result;
        }

        /// <summary>
        /// An InvalidConfigurationException is logged and shown here instead of being passed to the
        /// caller.
        /// </summary>
        private bool TrySetConfiguration(ConnectedDevice device)
        {
            var result = default(Result<ExistingConfigurationVersion>);

            try
            {
                result = _configurationProvider.SetCurrentConfigurationByIdentity(
                      device.ConfigurationIdentity,
                      device.FwHwFeatures,
                      device.HardwareInfo
                );
            }
            catch (InvalidConfigurationException exc)
            {
                _log.Error("Invalid configuration error.", exc);

                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.invalid_configuration", null, "Invalid configuration error") + ". " + exc.Message));
            }


            if (result.IsSuccess)
            {
                return true;
            }

            _log.ErrorFormat("Failed to set configuration. {0}", result.Error);

            // The translated text is followed by a period and the provider's error text.
            Messenger.Instance.Send(MessageNotificationEventArgs.Failure(string.Format(LanguageDictionary.Current.Translate("notification.set_conf_fail", null, "Failed to set configuration") + ". {0}", result.Error)));

            return false;
        }

        /// <summary>
        /// Does nothing for an uninitialized device. The update service is stopped before anything
        /// else. The port lock is released only for a COM session that reached Online, which is
        /// when connect keeps its lock. NotSet is applied only if the communication layer
        /// disconnects successfully.
        /// </summary>
        private async Task OnDisconnectAsyncCommand(CancellationToken token)
        {
            if (!_currentDevice.Initialized)
                return;

            Messenger.Instance.Send(CurrentDeviceUpdateServiceHandlingStateChangedEventArgs.Stop);

            if (_currentDevice.ConnectionType == ConnectionType.Com && _currentDevice.ConfigurationType == ConfigurationType.Online)
            {
                _log.Info("Releasing port by releasing Mutex");
                Locks.Default.Release(_currentDevice.Port);
            }

            _currentDevice.Connected = false;
            _currentDevice.Authorized = false;
            PropertyVault.Default.ClearDependenciesList();

            await _commandExecutor.OnDisconnectAsyncCommand(token).OnSuccess(() =>
            {
                _currentDevice.SetConfigurationTypeNotSet();
            });
        }

        /// <summary>
        /// Returns true as soon as a device is listed again on the port, which happens when a port
        /// arrival re-adds it. Otherwise it posts a Disconnect prompt and polls every 100 ms until
        /// the user answers. Retrying re-checks and may prompt again. Going offline returns false.
        /// </summary>
        private async Task<bool> CanReconnect(string port)
        {
            bool goOffline = false;

            while (true)
            {
                if (goOffline)
                {
                    return false;
                }

                bool waitReconnectPressed = true;

                if (ConfiguratorWizardModel.ConnectedDevices.FirstOrDefault(x => string.Equals(x.Port, port, StringComparison.Ordinal)) != null)
                {
                    return true;
                }

                CallbackNotificationEventArgs callback = CallbackNotificationEventArgs.Disconnect("Could not reach device.",
                    (x) =>
                    {
                        waitReconnectPressed = false;
                    },
                    () =>
                    {
                        goOffline = true;
                        waitReconnectPressed = false;
                    }
                );

                Messenger.Instance.Send(callback);
                while (waitReconnectPressed)
                {
                    await Task.Delay(100);
                }
            }
        }

        /// <summary>
        /// Acts only for the initialized, connected current device. The port name is compared
        /// ignoring case.
        /// </summary>
        private async Task PortDisconnected(string portName)
        {
            if (_currentDevice.Initialized && _currentDevice.Connected && string.Equals(_currentDevice.Port, portName, StringComparison.OrdinalIgnoreCase))
            {
                await _commandExecutor.OnDisconnectAsyncCommand(default);

                // Unsupported devices are not offered a reconnect. They are just uninitialized and
                // reset to NotSet.
                if (!_currentDevice.Supported)
                {
                    _currentDevice.Initialized = false;
                    _currentDevice.SetConfigurationTypeNotSet();
                    return;
                }

                // The watchdog would report the lost link over the reconnect prompt.
                ResourceLocator.Find<ViewModelLocator>(nameof(ViewModelLocator), false).ConnectedDeviceStatusViewModel.ScanRunning = false;
                if (await CanReconnect(portName))
                {
                    // Makes ConnectByPort skip TryLockPort once, instead of acquiring the port
                    // again for the session it resumes.
                    _isReconnecting = true;
                    await ConnectByPort(_currentDevice.Port, default);
                    return;
                }

                // Going offline keeps the loaded configuration usable under the Offline type and
                // gives back the COM port lock.
                _currentDevice.Initialized = false;
                _currentDevice.SetConfigurationTypeOffline();

                if (_currentDevice.ConnectionType == ConnectionType.Com)
                {
                    Locks.Default.Release(portName);
                }
            }
        }
    }
}

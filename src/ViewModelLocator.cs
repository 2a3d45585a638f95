/*
 * Acts as the root view model for the main window: it builds every long-lived page view model,
 * chooses which one is shown through CurrentViewModel and moves between them in response to
 * command, reboot, firmware, record-reading and messenger events. Device state drives the main
 * flow: when CurrentDevice.ConfigurationType changes, the generated configuration menu is rebuilt
 * or cleared and discovery is stopped or restarted. Generated pages come from MenuGenerator and
 * are torn down by CleanConfiguration before each rebuild. Geofencing pages get extra handling,
 * both around running commands and for the IO warning flags linked to an IO page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Configuration.Generator;
using NORBETRA.Configurator.Command;
using NORBETRA.Configurator.ConfiguratorWizard;
using NORBETRA.Configurator.ConnectedDeviceStatus;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.DynamicTable.Presets;
using NORBETRA.Configurator.Events;
using NORBETRA.Configurator.Extensions;
using NORBETRA.Configurator.FirmwareUpdate;
using NORBETRA.Configurator.FloatingComponents;
using NORBETRA.Configurator.Generated;
using NORBETRA.Configurator.Geofencing;
using NORBETRA.Configurator.IO;
using NORBETRA.Configurator.Menu;
using NORBETRA.Configurator.MenuBottom;
using NORBETRA.Configurator.Notification;
using NORBETRA.Configurator.ReadRecords;
using NORBETRA.Configurator.Reboot;
using log4net;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using Unity;
using UI.Core;
using UI.Core.Communication.Events;
using UI.Core.Controls;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.Device.CurrentDeviceUpdateService;
using UI.Core.DiscoveringServices.Bluetooth;
using UI.Core.DiscoveringServices.Events;
using UI.Core.DiscoveringServices.Serial;
using UI.Core.EventMessenger;
using UI.Core.Factory.Controls;
using UI.Core.Factory.DynamicProperties;
using XmlConfiguration = Configuration.Generator.Shared.XmlModels.Configuration;

namespace NORBETRA.Configurator
{
    public sealed class ViewModelLocator : ViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ViewModel _currentViewModel;
        private readonly MenuGenerator _viewsGenerator = ResourceLocator.Find<MenuGenerator>("MenuGenerator", false);
        private readonly CurrentDevice _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice", false);
        private readonly CommandExecutor _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor", true);
        private readonly IConfigurationProvider _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();

        /// <summary>
        /// Discovery and device update services are initialized before any view model is created;
        /// the page view models are then built once and live as long as the locator.
        /// </summary>
        public ViewModelLocator()
        {
            BluetoothDiscoveringServiceBase.Default.Initialize();
            SerialPortDiscoveringServiceBase.Default.Initialize();
            CurrentDeviceUpdateService.Default.Initialize();

            NotificationViewModel = new NotificationViewModel();
            PresetsViewModel = new PresetsViewModel();
            MainViewModel = new MainWindowViewModel();
            ConfiguratorWizardViewModel = new ConfiguratorWizardViewModel();
            MenuViewModel = new MenuViewModel();
            MenuBottomViewModel = DependencyFactory.Container.Resolve<MenuBottomViewModel>();
            ConnectedDeviceStatusViewModel = new ConnectedDeviceStatusViewModel();
            ReadRecordsViewModel = new ReadRecordsViewModel();
            FloatingComponentViewModel = new FloatingComponentViewModel();
            ExtensionsViewModel = new ExtensionsViewModel();
            RebootViewModel = new RebootViewModel();
            CommandViewModel = new CommandViewModel();
            CommandViewModel.OnFirmwareUpdate += CommandViewModel_OnFirmwareUpdate;
            CommandViewModel.OnReboot += Instance_OnRebootDevice;
            CommandViewModel.CommandRunning += OnCommandRunning;
            CommandViewModel.OnReadConfigurationFromDevice += CommandViewModel_OnReadConfigurationFromDevice;
            CommandViewModel.OnReadConfigurationFromFile += CommandViewModel_OnReadConfigurationFromFile;
            RebootViewModel.OnReboot += Instance_OnRebootDevice;
            ExtensionsViewModel.OnNavigateBack += Instance_GoBack;
            ShowExtensions = new RelayCommand(() => OnShowExtensions());
            // Set through the property so the wizard, not being a generated page, gets
            // OnChangedInit on first display.
            CurrentViewModel = ConfiguratorWizardViewModel;

            // Generated pages whose group boxes directly contain an LlsControl are initialized
            // when selected and cleaned up when left, but only while the device is online; the new
            // page is initialized before the old one is cleaned up. Controls outside a top-level
            // GroupBoxControl are not searched.
            MenuViewModel.SelectedMenuItemChanged += (s, a) =>
            {
                if (a.MenuItem == null) return;

                if (a.MenuItem.ViewModel is GeneratedViewModel currentGeneratedModel &&
                    currentGeneratedModel.Model.Controls.OfType<GroupBoxControl>().SelectMany(v => v.Controls).OfType<LlsControl>().Any() &&
                    _currentDevice.ConfigurationType == ConfigurationType.Online)
                {
                    currentGeneratedModel.OnChangedInit();
                }
                if (CurrentViewModel is GeneratedViewModel generatedModel &&
                    generatedModel.Model.Controls.OfType<GroupBoxControl>().SelectMany(v => v.Controls).OfType<LlsControl>().Any() &&
                    _currentDevice.ConfigurationType == ConfigurationType.Online)
                {
                    generatedModel.OnChangeCleanup();
                }
                Log.DebugFormat("Selected viewmodel: {0}", a.MenuItem.DefaultCaption);
                CurrentViewModel = a.MenuItem.ViewModel;
            };

            _commandExecutor.ReadRecords += InstanceReadRecords;
            _currentDevice.PropertyChanged += CurrentDevice_PropertyChanged;

            Messenger.Instance.Subscribe<ResetSpecIdEventArgs>(GetType(), OnResetSpecId);

            Log.InfoFormat("Started NORBETRA.Configurator {0}", MainViewModel.Version);
        }

        private void CommandViewModel_OnReadConfigurationFromFile(object sender, EventArgs e) => RefreshGeofencingView();

        private void CommandViewModel_OnReadConfigurationFromDevice(object sender, EventArgs e) => RefreshGeofencingView();

        /// <summary>
        /// Only the first geofencing page in the generated menu is refreshed; with no such page,
        /// nothing happens.
        /// </summary>
        private void RefreshGeofencingView()
        {
            GeofencingViewModel geofencingViewModel = MenuViewModel.GeneratedMenuItems.FirstOrDefault(i => i.ViewModel is GeofencingViewModel)?.ViewModel as GeofencingViewModel;
            geofencingViewModel?.OnGeofencingViewLoaded();
        }

        /// <summary>
        /// Disables the main window while a command runs. If a geofencing page is shown, it is
        /// cleaned up when the command starts and re-initialized with its map reloaded when it
        /// ends; other pages are left as they are.
        /// </summary>
        private void OnCommandRunning(object sender, bool commandRunning)
        {
            if (_currentViewModel is GeofencingViewModel currentGeofencingViewModel)
            {
                if (commandRunning)
                {
                    currentGeofencingViewModel.OnChangeCleanup();
                }
                else
                {
                    currentGeofencingViewModel.OnChangedInit();
                    currentGeofencingViewModel.OnMapLoaded();
                }
            }
            MainViewModel.IsEnabled = !commandRunning;
        }

        /// <summary>
        /// Returns from the extensions page to the wizard home: the offline configuration list is
        /// rebuilt starting from a single HOME group with no versions before defaults are loaded,
        /// and each connected device has its supported configuration looked up again, set to null
        /// when the lookup fails.
        /// </summary>
        private void Instance_GoBack()
        {
            MainViewModel.Reload();
            ConfiguratorWizardViewModel.ConfiguratorWizardModel.OfflineConfigurations.Clear();
            ConfiguratorWizardViewModel.ConfiguratorWizardModel.OfflineConfigurations.Add(new OfflineConfigurationGroup("HOME", string.Empty, Enumerable.Empty<ExistingConfigurationVersion>()));
            ConfiguratorWizardViewModel.LoadDefaultOfflineConfigurations();
            CommandViewModel.LoadOfflineDefaultValues();
            ConfiguratorWizardViewModel.CurrentView = ConfiguratorWizardViews.Home;

            foreach (ConnectedDevice connectedDevice in ConfiguratorWizardViewModel.ConfiguratorWizardModel.ConnectedDevices)
            {
                 _configurationProvider.GetSupportedConfigurationVersion(connectedDevice.ConfigurationVersion, connectedDevice.HardwareVersion.Version, connectedDevice.SpecId)
                    .OnFailure(() => connectedDevice.UpdateConfiguration(null))
                    .OnSuccess(config => connectedDevice.UpdateConfiguration(config));
            }

            CurrentViewModel = ConfiguratorWizardViewModel;
        }

        public ViewModel CurrentViewModel
        {
            get => _currentViewModel;
            set
            {
                // Captured before SetProperty overwrites the field, so the page being left can
                // still be cleaned up.
                var previous = _currentViewModel;
                if (!SetProperty(ref _currentViewModel, value)) return;
                // The page left is cleaned up and the page shown initialized; generated pages are
                // left to the menu handler above, which runs only their level sensors online.
                if (!(previous is GeneratedViewModel)) previous?.OnChangeCleanup();
                if (!(value is GeneratedViewModel)) value?.OnChangedInit();
            }
        }

        public RelayCommand ShowExtensions { get; }
        public MainWindowViewModel MainViewModel { get; }
        public ExtensionsViewModel ExtensionsViewModel { get; }
        /// <summary>
        /// Has a private setter because a new instance is created for every firmware update
        /// request.
        /// </summary>
        public FirmwareUpdateViewModel FirmwareUpdateViewModel { get; private set; }
        public ReadRecordsViewModel ReadRecordsViewModel { get; }
        public ConfiguratorWizardViewModel ConfiguratorWizardViewModel { get; }
        public MenuViewModel MenuViewModel { get; }
        public MenuBottomViewModel MenuBottomViewModel { get; }
        public ConnectedDeviceStatusViewModel ConnectedDeviceStatusViewModel { get; }
        public NotificationViewModel NotificationViewModel { get; }
        public PresetsViewModel PresetsViewModel { get; }
        public CommandViewModel CommandViewModel { get; }
        public FloatingComponentViewModel FloatingComponentViewModel { get; }
        public RebootViewModel RebootViewModel { get; }

        /// <summary>
        /// Works only while the wizard is shown; from any other page the command does nothing. The
        /// generated configuration is removed before switching.
        /// </summary>
        private void OnShowExtensions()
        {
            if (CurrentViewModel != ConfiguratorWizardViewModel) return;
            CleanConfiguration();
            CurrentViewModel = ExtensionsViewModel;
        }

        /// <summary>
        /// Each request builds a fresh firmware page for the given file and returns to the wizard
        /// on failure. Scanning is stopped and the page switched before the generated configuration
        /// is cleaned.
        /// </summary>
        private void CommandViewModel_OnFirmwareUpdate(object sender, FirmwareUpdateEventArgs e)
        {
            FirmwareUpdateViewModel = new FirmwareUpdateViewModel(e.FirmwareFilePath);
            FirmwareUpdateViewModel.Failure += (s, a) =>
            {
                CurrentViewModel = ConfiguratorWizardViewModel;
            };
            ConnectedDeviceStatusViewModel.ScanRunning = false;
            CurrentViewModel = FirmwareUpdateViewModel;
            CleanConfiguration();
        }

        /// <summary>
        /// Every progress event updates the records page; Initializing switches to it, and
        /// TransmittionEnd hands control back to the menu by selecting its first visible item.
        /// Other states only update the status.
        /// </summary>
        private void InstanceReadRecords(object sender, ReadRecordsEventArgs args)
        {
            ReadRecordsViewModel.UpdateStatus(args.ReadRecordsState, args.Value, args.Error);
            if (args.ReadRecordsState == ReadRecordsState.Initializing)
            {
                CurrentViewModel = ReadRecordsViewModel;
            }

            if (args.ReadRecordsState == ReadRecordsState.TransmittionEnd)
            {
                MenuViewModel.SelectFirstVisibleItem();
            }
        }

        /// <summary>
        /// Resets the spec ID of the connected device on the current device's port, if any,
        /// refreshes the device list and shows the reboot page with RebootWithoutCommand set,
        /// unlike the Starting branch of a normal reboot.
        /// </summary>
        private void OnResetSpecId(ResetSpecIdEventArgs args)
        {
            ConfiguratorWizardViewModel.ConfiguratorWizardModel.ConnectedDevices.FirstOrDefault(x => x.Port == _currentDevice.Port)?.ResetSpecId();
            ConfiguratorWizardViewModel.ConfiguratorWizardModel.UpdateConnectedDevices();
            RebootViewModel.RebootWithoutCommand = true;
            ConnectedDeviceStatusViewModel.ScanRunning = false;
            CurrentViewModel = RebootViewModel;
        }

        /// <summary>
        /// DeviceInfoUpdateRequired and Failed both return to the wizard; Completed reselects the
        /// first menu item and restarts endless scanning with no cancellation. Any state outside
        /// the four handled ones throws.
        /// </summary>
        private void Instance_OnRebootDevice(object sender, RebootEventArgs args)
        {
            switch (args.State)
            {
                case DeviceRebootState.Starting:
                    // The keyword flag reflects whether the current device has a non-empty keyword
                    // at the moment the reboot starts.
                    RebootViewModel.KeywordIsSet = !string.IsNullOrEmpty(_currentDevice.Keyword);
                    RebootViewModel.RebootWithoutCommand = false;
                    ConnectedDeviceStatusViewModel.ScanRunning = false;
                    CurrentViewModel = RebootViewModel;
                    break;

                case DeviceRebootState.DeviceInfoUpdateRequired:
                    CurrentViewModel = ConfiguratorWizardViewModel;
                    break;

                case DeviceRebootState.Completed:
                    MenuViewModel.SelectFirstVisibleItem();
                    ConnectedDeviceStatusViewModel.InfiniteScan(System.Threading.CancellationToken.None);
                    break;

                case DeviceRebootState.Failed:
                    CurrentViewModel = ConfiguratorWizardViewModel;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reacts only to ConfigurationType changes. Online and Offline both stop discovery first;
        /// any other value tears the configuration down, returns to the wizard, unselects all
        /// configurations and restarts discovery. Being async void, the method may return to the
        /// event source at its first await, so default values can load after the handler has
        /// returned.
        /// </summary>
        private async void CurrentDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.Equals(e.PropertyName, nameof(CurrentDevice.ConfigurationType),
                    StringComparison.Ordinal)) return;

            switch (_currentDevice.ConfigurationType)
            {
                case ConfigurationType.Online:
                    Messenger.Instance.Send(DiscoveringServiceStateEventArgs.Stop);
                    // Online always rebuilds the generated menu and selects its first item before
                    // scanning starts and online defaults load.
                    ReGenerateConfiguration();
                    MenuViewModel.SelectFirstVisibleItem();
                    ConnectedDeviceStatusViewModel.InfiniteScan(System.Threading.CancellationToken.None);
                    await CommandViewModel.LoadOnlineDefaultValues();
                    break;
                case ConfigurationType.Offline:
                    Messenger.Instance.Send(DiscoveringServiceStateEventArgs.Stop);
                    // Without a device name the menu is rebuilt with offline defaults; with a name
                    // set, the existing menu is kept and only its device-dependent items are
                    // disabled.
                    if (string.IsNullOrEmpty(_currentDevice.DeviceName))
                    {
                        ReGenerateConfiguration();
                        MenuViewModel.SelectFirstVisibleItem();
                        await CommandViewModel.LoadOfflineDefaultValues();
                    }
                    else
                    {
                        MenuViewModel.DisableDeviceDependent();
                    }
                    break;
                default:
                    ConnectedDeviceStatusViewModel.ScanRunning = false;
                    CleanConfiguration();
                    CurrentViewModel = ConfiguratorWizardViewModel;
                    _configurationProvider.UnSelectAllConfigurations();
                    Messenger.Instance.Send(DiscoveringServiceStateEventArgs.Run);
                    break;
            }
        }

        /// <summary>
        /// Clears the previous generated menu first, then adds each new item in order; geofencing
        /// pages are hooked so their IO warnings are recomputed when their view loads.
        /// </summary>
        private void ReGenerateConfiguration()
        {
            CleanConfiguration();
            IEnumerable<MenuItem> menuItems = _viewsGenerator.GenerateConfiguration();
            foreach (MenuItem item in menuItems)
            {
                MenuViewModel.AddMenuItem(item);
                if (item.ViewModel is GeofencingViewModel geofencingViewModel)
                {
                    geofencingViewModel.OnViewLoaded += GeofencingViewModel_OnViewLoaded;
                }
            }
        }

        private void GeofencingViewModel_OnViewLoaded(object sender, EventArgs e)
        {
            UpdateIoDependencyControlIoElementCollections();
        }

        /// <summary>
        /// Shared teardown used before regeneration, on the extensions and firmware pages, and when
        /// the configuration type becomes neither online nor offline.
        /// </summary>
        private void CleanConfiguration()
        {
            MenuViewModel.ResetGeneratedMenu();
            // Unregisters the messenger subscribers of the generated pages only; the long-lived
            // view models that subscribed in their constructors keep receiving messages.
            Messenger.Instance.UnRegisterAll();
            CommandViewModel.CleanPropertyVault();
        }

        /// <summary>
        /// Marks IO entries in each geozone's dependency control as warnings when the IO they name
        /// has priority 0 on the linked IO page. The linked page is found by the unlocalized name
        /// stored in the first geofencing configuration; a blank name, or a missing IO or
        /// geofencing page, ends the method without changes.
        /// </summary>
        private void UpdateIoDependencyControlIoElementCollections()
        {
            XmlConfiguration configuration = _configurationProvider.Provide().Value;
            string ioViewName = configuration.GeofencingConfigurations.FirstOrDefault()?
                .GeozoneCollection?.IoDependency?.DependentIoViewName;
            
            if(string.IsNullOrWhiteSpace(ioViewName)) return;
            
            IoViewModel ioViewModel = MenuViewModel.GeneratedMenuItems.FirstOrDefault(i => i.UnlocalizedValue == ioViewName && i.ViewModel is IoViewModel)?.ViewModel as IoViewModel;
            
            if (ioViewModel == null) return;
                        
            GeofencingViewModel geofencingViewModel = MenuViewModel.GeneratedMenuItems.FirstOrDefault(i => (i.ViewModel is GeofencingViewModel))?.ViewModel as GeofencingViewModel;

            if (geofencingViewModel == null) return;

            // Track items without a priority are skipped, and entries matching none of the
            // remaining items keep their previous flag.
            foreach (IoTrackItem ioTrackItem in ioViewModel.Model.IoTrackItems.Where(i => i.Priority != null))
            {
                foreach (Geozone geofence in geofencingViewModel.Model.Zones)
                {
                    foreach (IoDependencyItem ioDependencyItem in geofence.IoDependencyControl.Items)
                    {
                        foreach (SelectableDynamicPropertyBase<int> ioEntry in ioDependencyItem.IoProperty.Collection)
                        {
                            // An entry matches when its integer value, as a string, equals the
                            // track item's property ID and the priority is a byte property.
                            if (ioEntry.Value.ToString() != ioTrackItem.Name.PropertyId || !(ioTrackItem.Priority.Property is ByteDynamicProperty byteProperty)) continue;
                            
                            // For example, entry value 21 against a track item with ID 21 and
                            // priority 0 is a warning; priority 1 clears it, and entry value 0
                            // never warns.
                            bool isWarning = byteProperty.Value == 0 && ioEntry.Value != 0;

                            // Written only when it differs, so unchanged entries are not set
                            // again.
                            if (isWarning != ioEntry.IsWarning)
                                ioEntry.IsWarning = isWarning;
                        }
                    }
                }
            }
        }
    }
}

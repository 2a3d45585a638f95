using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Interfaces;
using NORBETRA.Configurator.ConnectedDeviceStatus;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.DeviceInternalStatuses.TabControl.BeaconStatuses;
using NORBETRA.Configurator.DeviceInternalStatuses.TabControl.CanStatuses;
using NORBETRA.Configurator.DeviceInternalStatuses.TabControl.FmsStatuses;
using NORBETRA.Configurator.DeviceInternalStatuses.TabControl.Gnss;
using NORBETRA.Configurator.DeviceInternalStatuses.TabControl.Gsm;
using NORBETRA.Configurator.DeviceInternalStatuses.TabControl.IoStatuses;
using NORBETRA.Configurator.DeviceInternalStatuses.TabControl.Maintenance;
using NORBETRA.Configurator.DeviceInternalStatuses.TabControl.ObdStatuses;
using NORBETRA.Configurator.DeviceInternalStatuses.TabControl.TachographStatuses;
using NORBETRA.Configurator.DeviceInternalStatuses.TabControl.Tst100Lock;
using Configuration.Generator;
using NORBETRA.Portation;
using Microsoft.Win32;
using SerialPortWrapper;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using Jalterex.WPF.Base.Utils;
using UI.Core;
using UI.Core.Communication.Events.Notification;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.EventMessenger;
using UI.Core.Helpers.Enums;
using UI.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using UI.Core.Communication;
using Unity;
using log4net;

namespace NORBETRA.Configurator.DeviceInternalStatuses
{
    /// <summary>
    /// Polls the connected device for its internal statuses, fans the mapped results out to the
    /// per-section child view models, and offers memory card formatting and HTML export of the
    /// visible statuses.
    /// </summary>
    [DynamicContent(typeof(DeviceInternalStatusesView))]
    public class DeviceInternalStatusesViewModel : ViewModelAbstract<DeviceInternalStatusesModel>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly CurrentDevice _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice", false);
        private readonly ICommunication _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor", false);

        private readonly IConfigurationProvider _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();
        private readonly IStatusMapper _statusMapper = DependencyFactory.Container.Resolve<IStatusMapper>();
        private readonly IIoStatusesTypeValidator _ioStatusesTypeValidator = DependencyFactory.Container.Resolve<IIoStatusesTypeValidator>();
        private readonly IAwaitableCallBackNotification _awaitableCallBackNotification = DependencyFactory.Container.Resolve<IAwaitableCallBackNotification>();

        private DeviceInternalStatusesModel _model;
        private bool _extendedStatusData;

        public GnssViewModel GnssViewModel { get; }

        public GsmViewModel GsmViewModel { get; set; }

        public CanStatusesViewModel CanStatusesViewModel { get; set; }

        public ObdStatusesViewModel ObdStatusesViewModel { get; set; }

        public IoStatusesViewModel IoStatusesViewModel { get; }

        public FmsStatusesViewModel FmsStatusesViewModel { get; }

        public TachographStatusesViewModel TachographStatusesViewModel { get; }

        public BeaconStatusesViewModel BeaconStatusesViewModel { get; set; }

        public MaintenanceViewModel MaintenanceViewModel { get; set; }

        public Tst100LockViewModel Tst100LockViewModel { get; set; }

        public ConnectedDeviceStatusViewModel ConnectedDeviceStatusViewModel { get; set; }

        private InternalStatus _deviceFirmwareVersion;

        public AsyncCommand FormatMicroSd { get; }

        public AsyncCommand ExportStatusesToFileAsyncCommand { get; }

        public InternalStatus DeviceFirmwareVersion
        {
            get => _deviceFirmwareVersion;
            set => SetProperty(ref _deviceFirmwareVersion, value);
        }

        public sealed override DeviceInternalStatusesModel Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        public DeviceInternalStatusesViewModel()
        {
            Model = new DeviceInternalStatusesModel();
            GnssViewModel = new GnssViewModel();
            GsmViewModel = new GsmViewModel();
            CanStatusesViewModel = new CanStatusesViewModel();
            ObdStatusesViewModel = new ObdStatusesViewModel();
            IoStatusesViewModel = new IoStatusesViewModel();
            FmsStatusesViewModel = new FmsStatusesViewModel();
            TachographStatusesViewModel = new TachographStatusesViewModel();
            BeaconStatusesViewModel = new BeaconStatusesViewModel();
            MaintenanceViewModel = new MaintenanceViewModel();
            ExportStatusesToFileAsyncCommand = new AsyncCommand(OnExportStatusesToFile);
            FormatMicroSd = new AsyncCommand(OnFormatMicroSd, CanFormatMicroSd);

            // Seeded from the firmware version known at connection time. ChangeFirmwareVersion
            // later replaces only its Value, so bindings to this instance stay valid.
            DeviceFirmwareVersion = new InternalStatus
            {
                Name = "status.firmware_version",
                Value = _currentDevice.BlueFirmwareVersion,
                Visibility = Visibility.Visible,
                Group = InternalStatusGroup.DeviceInfo
            };

            // When no locator is registered, ConnectedDeviceStatusViewModel stays null and the
            // first scan update dereferences it.
            var viewModelLocator = ResourceLocator.Find<ViewModelLocator>("ViewModelLocator", false);
            if (viewModelLocator != null)
            {
                ConnectedDeviceStatusViewModel = viewModelLocator.ConnectedDeviceStatusViewModel;
            }
        }

        /// <summary>
        /// Tells the base view model to run InfiniteScan as a long-lived task.
        /// </summary>
        public override bool HaveInfiniteTask => true;

        public void ChangeFirmwareVersion(string firmwareVersion)
        {
            DeviceFirmwareVersion.Value = firmwareVersion;
        }

        /// <summary>
        /// Asks the user for a yes/no confirmation first. A failed result, meaning No or a
        /// dismissed dialog, leaves the card untouched.
        /// </summary>
        private async Task OnFormatMicroSd(CancellationToken cancellationToken)
        {
            const string confirmParameters = "Do you really want to format SD card ?";
            var result = await _awaitableCallBackNotification.Start(NotificationType.YesNo, confirmParameters, "Confirmation", null);
            if (result.IsFailure)
            {
                return;
            }

            var formatResult = await _commandExecutor.OnFormatMicroSd(cancellationToken);
            Messenger.Instance.Send(formatResult.IsFailure ? MessageNotificationEventArgs.Failure(formatResult.Error) : MessageNotificationEventArgs.Success("Format completed"));
        }

        /// <summary>
        /// Formatting is allowed only when status 777 parses as a non-zero byte. A missing status,
        /// a null value, a non-numeric value or a value outside 0..255 gives false through the
        /// TryParse default of 0.
        /// </summary>
        private bool CanFormatMicroSd()
        {
            var microSdCardState = Model.InternalStatuses?[777u];
            if (microSdCardState?.Value == null) 
            {
                return false;
            }
            byte.TryParse(microSdCardState.Value.ToString(), out var microSdCardStateValue);
            return microSdCardStateValue != 0;
        }

        /// <summary>
        /// Runs until cancelled. It waits 5 s after a good poll and 30 s after a failed request.
        /// Each iteration replaces the UI-bound collections on the dispatcher thread and never
        /// edits them in place.
        /// </summary>
        public override async Task InfiniteScan(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                var internalStatusResult = default(Result<List<ResponseValue>>);

                // Once extended status data has been seen, the plain status request is never sent
                // again. From then on, the feature flags read from the last plain response decide
                // each iteration.
                if (!_extendedStatusData)
                {
                    internalStatusResult = await _commandExecutor.OnGetInternalStatus(cancellationToken);

                    if (internalStatusResult.IsFailure)
                    {
                        Log.ErrorFormat("Failed to get device internal status. Reason: {0}. Will be retrying after 30 seconds.", internalStatusResult.Error);

                        await TaskEx.Delay(30000, cancellationToken).ConfigureAwait(false);
                        continue;
                    }

                    // These casts assume the response holds keys 784, 781 and 773 as StatusData.
                    // If any is absent, FirstOrDefault gives a default pair and the cast or
                    // dereference throws, which ends the loop.
                    _currentDevice.StatusProtocolFeatures = (StatusProtocolFeatures)((StatusData)internalStatusResult.Value.FirstOrDefault(x => (uint)x.Key == 784u).Value).ConvertedValue;
                    _currentDevice.UpdateProtocolVersion(((StatusData)internalStatusResult.Value.FirstOrDefault(x => (uint)x.Key == 781u).Value).ByteValue);
                    // The battery-only flag is set only when the converted value equals boxed int
                    // 0. A 0 of another numeric type would not match.
                    _currentDevice.WorksFromBatteryOnly = ((StatusData)internalStatusResult.Value.FirstOrDefault(x => (uint)x.Key == 773u).Value).ConvertedValue.Equals(0);
                }

                // The extended response replaces the plain one. After a failure here the loop
                // skips straight to the next extended request, because _extendedStatusData is
                // already true.
                if (_currentDevice.StatusProtocolFeatures.HasFlag(StatusProtocolFeatures.ExtendedStatusData))
                {
                    _extendedStatusData = true;
                    internalStatusResult = await _commandExecutor.OnGetExtendedStatusGroup(ExtendedStatusDataGroups.All, cancellationToken);
                    if (internalStatusResult.IsFailure)
                    {
                        Log.ErrorFormat("Failed to get device extended internal status. Reason: {0}. Will be retrying after 30 seconds.", internalStatusResult.Error);

                        await TaskEx.Delay(30000, cancellationToken).ConfigureAwait(false);
                        continue;
                    }
                }

                // Calls Value on the configuration result unchecked. The hardware option match
                // ignores case, so "h3" and "H3" both count.
                var mappedStatuses = _statusMapper.Map(internalStatusResult.Value, _configurationProvider.Provide().Value.IoConfigurations,
                    _currentDevice.StatusProtocolFeatures.HasFlag(StatusProtocolFeatures.DynamicDouts),
                    _currentDevice.HardwareInfo != null && _currentDevice.HardwareInfo.HardwareOptionValues.Contains("H3", StringComparer.InvariantCultureIgnoreCase),
                    _currentDevice.StatusProtocolFeatures.HasFlag(StatusProtocolFeatures.Tst100LockFunctionality)
                );

                // The mapped collections are bound in the view, so they are assigned on the UI
                // thread. Dispatcher is null-checked because Application.Current may be shutting
                // down.
                Application.Current.Dispatcher?.Invoke(() =>
                {
                    Model.InternalStatuses = mappedStatuses.InternalStatuses;
                    // The IO type is worked out before the switch, and the switch then fills only
                    // the adapter view model that matches it. The export relies on the same type
                    // to choose its external list.
                    Model.IoStatusesType = _ioStatusesTypeValidator.Validate(mappedStatuses.InternalStatuses, _currentDevice.StatusProtocolFeatures.HasFlag(StatusProtocolFeatures.LvCanObdPresence));

                    switch (Model.IoStatusesType)
                    {
                        case IoStatusesType.Can:
                            // These indexers assume the mapper always yields the adapter and OBD
                            // keys for the type the validator chose.
                            CanStatusesViewModel.AdapterName = mappedStatuses.InternalStatuses[787u];
                            CanStatusesViewModel.AdapterId = mappedStatuses.InternalStatuses[788u];
                            CanStatusesViewModel.ProgramNumber = mappedStatuses.InternalStatuses[552u];
                            CanStatusesViewModel.SoftwareVersion = mappedStatuses.InternalStatuses[553u];
                            CanStatusesViewModel.IoItemExternalStatuses = mappedStatuses.IoStatuses.IoExternalStatuses;
                            break;
                        case IoStatusesType.Obd:
                            ObdStatusesViewModel.ObdVin = mappedStatuses.InternalStatuses[550u];
                            ObdStatusesViewModel.ObdProtocol = mappedStatuses.InternalStatuses[551u];
                            ObdStatusesViewModel.ObdIcVersion = mappedStatuses.InternalStatuses[785u];
                            ObdStatusesViewModel.IoItemExternalStatuses = mappedStatuses.IoStatuses.IoExternalStatuses;
                            break;
                        case IoStatusesType.None:
                            break;
                    }

                    ConnectedDeviceStatusViewModel.FirmwareVersion = mappedStatuses.InternalStatuses[770u].Value.ToString();
                    MaintenanceViewModel.Model.Douts = mappedStatuses.DoutsStatuses;
                    GsmViewModel.Sockets = mappedStatuses.SocketsStatuses;
                    BeaconStatusesViewModel.BeaconsModel = mappedStatuses.BeaconsStatuses;
                    GnssViewModel.InternalStatuses = mappedStatuses.InternalStatuses;
                    GsmViewModel.InternalStatuses = mappedStatuses.InternalStatuses;
                    TachographStatusesViewModel.TachographIoItemStatuses = mappedStatuses.IoStatuses.TachographIoStatuses;
                    FmsStatusesViewModel.FmsIoItemStatuses = mappedStatuses.IoStatuses.FmsIoStatuses;
                    IoStatusesViewModel.IoItemStatuses = mappedStatuses.IoStatuses.IoItemStatuses;
                    MaintenanceViewModel.UpdateLlsSensors(mappedStatuses.IoStatuses.LlsSensorsStatuses);
                    // Read back from Model, which was assigned the same mapped collection a few
                    // lines above.
                    MaintenanceViewModel.Model.Rs232_485 = Model.InternalStatuses?[782u];
                    // Tst100LockViewModel is never assigned in this class, so the call is
                    // null-guarded.
                    Tst100LockViewModel?.UpdateLockStatuses(mappedStatuses.IoStatuses.Tst100LockStatuses);
                    _currentDevice.StatusesReceived = true;
                });

                Log.Info("Time until next internal status pull: 5s");
                await TaskEx.Delay(5000, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Exports only the statuses currently visible. If the user cancels the dialog (a null or
        /// false result), nothing is mapped or written.
        /// </summary>
        private async Task OnExportStatusesToFile(CancellationToken token)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Title = "Save statuses to file",
                FileName = "Statuses",
                AddExtension = true,
                Filter = "HTML file (*.html)|*.html"
            };
            var showDialog = saveFileDialog.ShowDialog();
            if (!showDialog.HasValue || !showDialog.Value)
            {
                return;
            }

            // Assumes Model.InternalStatuses and IoItemStatuses are already populated. Before the
            // first successful poll they may be null.
            var internalStatuses = Model.InternalStatuses.Where(x => x.Value.Visibility == Visibility.Visible).ToList();
            var ioInternalStatuses = IoStatusesViewModel.IoItemStatuses.Where(x => x.Visibility == Visibility.Visible).ToList();
            // Stays empty when the IO type is None, so the export then has no external IO section
            // content.
            var ioExternalStatuses = new List<InternalStatus>();
            switch (Model.IoStatusesType)
            {
                case IoStatusesType.Can:
                    ioExternalStatuses = CanStatusesViewModel.IoItemExternalStatuses.Where(x => x.Visibility == Visibility.Visible).ToList();
                    break;
                case IoStatusesType.Obd:
                    ioExternalStatuses = ObdStatusesViewModel.IoItemExternalStatuses.Where(x => x.Visibility == Visibility.Visible).ToList();
                    break;
                case IoStatusesType.None:
                    break;
            }

            var statusesMapper = new StatusesMapper(internalStatuses, ioInternalStatuses, ioExternalStatuses, GsmViewModel.Sockets);
            var mapResult = statusesMapper.GetStatuses();
            if (mapResult.IsSuccess)
            {
                var exportResult = FileStore.Instance.HtmlSerialize(mapResult.Value, saveFileDialog.FileName);
                Messenger.Instance.Send(exportResult.IsSuccess
                    ? MessageNotificationEventArgs.Success("Statuses has been successfully saved.")
                    : MessageNotificationEventArgs.Failure(exportResult.Error));
            }
            else
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(mapResult.Error));
            }
        }
    }
}

/*
 * Backs a maintenance tab that captures device logs, memory dumps and accelerometer data to disk,
 * toggles digital outputs, and fits a cubic calibration polynomial to level-sensor measurement
 * rows. The capture commands pick a folder from settings, falling back to the Desktop, and ask the
 * shared command executor for data. Log and dump captures then store the current configuration
 * beside the data and zip the output folder. Log and accelerometer captures share the
 * _captureLogCompleted flag with the unawaited Countdown loop, which posts remaining seconds until
 * that flag is set or the token is cancelled. Calibration rows live in Model.LlsMeasurements,
 * which the row commands keep at four or more entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Configuration.Generator;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Configurator.ConnectedDeviceStatus;
using NORBETRA.Configurator.DeviceInternalStatuses.Douts;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.Properties;
using Microsoft.Win32;
using NORBETRA.Portation;
using SerialPortWrapper;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Communication.Events.Notification;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Device;
using UI.Core.DeviceDataExport;
using UI.Core.Events;
using UI.Core.EventMessenger;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Writers;
using UI.Core.Interfaces;
using Unity;

namespace NORBETRA.Configurator.DeviceInternalStatuses.TabControl.Maintenance
{
    public class MaintenanceViewModel : ViewModelAbstract<MaintenanceModel>
    {
        #region -- Private and internal fields, properties --

        private readonly ILog _log;
        private MaintenanceModel _model;
        /// <summary>
        /// Cleared when a log or accelerometer capture starts and set in that capture's finally
        /// block; Countdown polls it to know when to stop posting ticks.
        /// </summary>
        private bool _captureLogCompleted;
        /// <summary>
        /// These three collaborators are resolved when the instance is created, before the
        /// constructor body runs, and the commands call them directly.
        /// </summary>
        private readonly CurrentDevice _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice");
        private readonly ICommunication _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor");
        private readonly IConfigurationProvider _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();
        /// <summary>
        /// Assigned only in the constructor, and only when the "ViewModelLocator" resource is a
        /// ViewModelLocator; the log capture uses it to pause and resume device scanning.
        /// </summary>
        private readonly ConnectedDeviceStatusViewModel _connectedDeviceStatusViewModel;

        #endregion

        #region -- Public properties, indexers --

        /// <summary>
        /// The command parameter is the id of the digital output to flip.
        /// </summary>
        public AsyncCommand<int> ToggleDoutStateAsyncCommand { get; }

        public AsyncCommand OpenLogDir { get; }
        public AsyncCommand OpenDumpDir { get; }
        public AsyncCommand OpenAccDir { get; }
        public AsyncCommand CaptureLogCommand { get; }
        public AsyncCommand CaptureDumpCommand { get; }
        public AsyncCommand CaptureAccCommand { get; }

        public AsyncCommand AddRow { get; }
        /// <summary>
        /// Both row commands take the table row they act on as their parameter.
        /// </summary>
        public AsyncCommand<LlsMeasurement> RemoveRow { get; }
        public AsyncCommand ClearRows { get; }
        public AsyncCommand<LlsMeasurement> MeasureLlsCommand { get; }
        public AsyncCommand CalculateLlsPolynom { get; }
        public AsyncCommand ExportLlsDataCommand { get; }
        public AsyncCommand CheckTsmConnection { get; }

        public sealed override MaintenanceModel Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        #endregion

        #region -- Constructors --

        public MaintenanceViewModel()
        {
            // The logger is named after this class, found through reflection on the running
            // constructor.
            _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Model = new MaintenanceModel();
            // Four empty rows are seeded; OnClearRows restores the same four and OnRemoveRow never
            // lets the count drop below four.
            Model.LlsMeasurements.Add(new LlsMeasurement());
            Model.LlsMeasurements.Add(new LlsMeasurement());
            Model.LlsMeasurements.Add(new LlsMeasurement());
            Model.LlsMeasurements.Add(new LlsMeasurement());
            CaptureLogCommand = new AsyncCommand(OnCaptureLogCommand);
            CaptureDumpCommand = new AsyncCommand(OnCaptureDumpCommand);
            CaptureAccCommand = new AsyncCommand(OnCaptureAccCommand);
            ToggleDoutStateAsyncCommand = new AsyncCommand<int>(OnToggleDoutState);
            OpenAccDir = new AsyncCommand(OnOpenAccDir);
            OpenDumpDir = new AsyncCommand(OnOpenDumpDir);
            OpenLogDir = new AsyncCommand(OnOpenLogDir);
            AddRow = new AsyncCommand(OnAddRow);
            RemoveRow = new AsyncCommand<LlsMeasurement>(OnRemoveRow);
            ClearRows = new AsyncCommand(OnClearRows);
            MeasureLlsCommand = new AsyncCommand<LlsMeasurement>(OnMeasureLlsCommand);
            CalculateLlsPolynom = new AsyncCommand(OnCalculateLlsPolynom);
            ExportLlsDataCommand = new AsyncCommand(OnExportLlsDataCommand);
            CheckTsmConnection = new AsyncCommand(OnCheckTsmConnection);
            // If the locator is missing or of another type, the pattern match fails and the field
            // stays null.
            if (ResourceLocator.Find<ViewModelLocator>("ViewModelLocator") is ViewModelLocator locator)
            {
                _connectedDeviceStatusViewModel = locator.ConnectedDeviceStatusViewModel;
            }
        }
        #endregion

        #region -- Commands --
        /// <summary>
        /// Resolves and creates the target folder and the exporter's output folder, pauses
        /// scanning, and starts the countdown without awaiting it. It then waits for the device
        /// log; on success it writes the text, stores the configuration, zips the output folder and
        /// deletes it.
        /// </summary>
        private async Task OnCaptureLogCommand(CancellationToken cancellationToken)
        {
            // The log and dump captures read the same directory setting.
            Model.LogCaptureDir = Settings.Default.LogCaptureDumpDir;
            if (string.IsNullOrEmpty(Model.LogCaptureDir))
            {
                Model.LogCaptureDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            try
            {
                Directory.CreateDirectory(Model.LogCaptureDir);
            }
            catch (Exception)
            {
                _log.Error("Can't create directory");
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("create_dir_fail", "Can not create directory"));
                return;
            }
            _captureLogCompleted = false;
            // LogCaptureTime is read as minutes here, whereas AccCaptureTime is read as seconds; a
            // setting of 2 gives a 120 second capture and a countdown starting at 120.
            var logCaptureTime = TimeSpan.FromMinutes(Settings.Default.LogCaptureTime);
            // The exporter derives OutputDirectory, LogPath, CfgPath and ZipPath from the device
            // type, IMEI and chosen folder.
            var exporter = new LogExport(_currentDevice.FmType, _currentDevice.Imei, Model.LogCaptureDir);
            try
            {
                Directory.CreateDirectory(exporter.OutputDirectory);
            }
            catch (Exception)
            {
                _log.Error("Can't create output directory");
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("create_dir_fail", "Can not create directory"));
                return;
            }
            //stop timer from finishing while capturing the log info does not interfere
            _connectedDeviceStatusViewModel.ScanRunning = false;
            Messenger.Instance.Send(CommandExecutionNotificationEventArgs.LogCapture(CaptureLogCommand));
            // Not awaited: the countdown runs alongside the capture and stops once the finally
            // block sets _captureLogCompleted.
            Countdown(logCaptureTime, cancellationToken);
            try
            {
                var result = await _commandExecutor.CaptureLog(logCaptureTime, cancellationToken);
                if (result.IsSuccess)
                {
                    var fileWriter = new TextFileWriter(exporter.LogPath);
                    fileWriter.Write(result.Value.ToString());
                    fileWriter.Save();
                    var config = _configurationProvider.Provide();
                    // The configuration is written to exporter.CfgPath before compression.
                    await _commandExecutor.OnStoreConfigurationToFileAsyncCommand(config, exporter.CfgPath, cancellationToken);
                    var fileStore = FileStore.Instance;
                    // Compression runs before the recursive delete, so the output folder is
                    // removed only once the zip has been written.
                    fileStore.CompressFolder(exporter.ZipPath, null, exporter.OutputDirectory);
                    Directory.Delete(exporter.OutputDirectory, true);
                    Messenger.Instance.Send(new HideNotificationEventArgs());
                    Model.ShowLogOpen = true;
                } else
                {
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error));
                    Model.ShowLogOpen = false;
                }
            }
            finally
            {
                // Also after a cancel or a thrown error, so the countdown ends and the scan resumes.
                _captureLogCompleted = true;
                // Scanning is restarted only if it is still paused, and with a fresh token that
                // this command's cancellation does not reach.
                if (!_connectedDeviceStatusViewModel.ScanRunning)
                {
                    //Continue scanning if finished faster
                    _connectedDeviceStatusViewModel.InfiniteScan(new CancellationTokenSource().Token);
                }
            }
        }

        /// <summary>
        /// async void, so it returns to the caller at the first delay and cannot be awaited.
        /// Exceptions are caught here because none could reach the caller. About every 100 ms it
        /// posts the whole seconds left. Example: 120 s with 0.35 s elapsed gives 119.65, and the
        /// int cast truncates it to 119. Once the capture overruns its time, the posted value goes
        /// negative.
        /// </summary>
        private async void Countdown(TimeSpan logCaptureTime, CancellationToken cancellationToken)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                while (!cancellationToken.IsCancellationRequested && !_captureLogCompleted)
                {
                    var time = (int)(logCaptureTime - stopwatch.Elapsed).TotalSeconds;
                    Messenger.Instance.Send(new CaptureLogEventArgs(time));
                    await TaskEx.Delay(100, cancellationToken);
                }
            }
            catch (Exception e)
            {
                // An exception from the delay ends the loop and is logged here.
                _log.Error("Stopwatch error", e);
            }
            finally
            {
                stopwatch.Stop();
            }
        }

        /// <summary>
        /// Same folder handling as the log capture, but with no countdown and no scan pause. The
        /// device writes the dump straight into exporter.OutputDirectory, then the configuration is
        /// added, the folder is zipped and the temporary folder is removed with retries.
        /// </summary>
        private async Task OnCaptureDumpCommand(CancellationToken cancellationToken)
        {
            Model.DumpCaptureDir = Settings.Default.LogCaptureDumpDir;
            if (string.IsNullOrEmpty(Model.DumpCaptureDir))
            {
                Model.DumpCaptureDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            try
            {
                Directory.CreateDirectory(Model.DumpCaptureDir);
            }
            catch (Exception e)
            {
                _log.ErrorFormat("Can't create directory. {0}", e);
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("create_dir_fail", "Can not create directory"));
                return;
            }

            var exporter = new DumpExport(_currentDevice.FmType, _currentDevice.Imei, Model.DumpCaptureDir);
            try
            {
                Directory.CreateDirectory(exporter.OutputDirectory);
            }
            catch (Exception e)
            {
                _log.ErrorFormat("Can't create output directory. {0}", e);
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("create_dir_fail", "Can not create directory"));
                return;
            }

            Messenger.Instance.Send(CommandExecutionNotificationEventArgs.DumpCapture(CaptureDumpCommand));
            // Failure shows the executor's error and hides the open-folder button; no zip is made
            // and the output folder is left as it is.
            var result = await _commandExecutor.CaptureDump(exporter.OutputDirectory, cancellationToken);
            if (result.IsSuccess)
            {
                var config = _configurationProvider.Provide();
                await _commandExecutor.OnStoreConfigurationToFileAsyncCommand(config, exporter.CfgPath, cancellationToken);
                var fileStore = FileStore.Instance;
                fileStore.CompressFolder(exporter.ZipPath, null, exporter.OutputDirectory);
                await TryDeleteTempFolder(cancellationToken, exporter);
                Messenger.Instance.Send(new HideNotificationEventArgs());
                Model.ShowDumpOpen = true;
            } else
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error));
                Model.ShowDumpOpen = false;
            }
        }

        /// <summary>
        /// Makes up to five recursive delete attempts, pausing 20 ms after each IOException.
        /// Exceptions of other types are not caught here. After the fifth failure it returns
        /// normally, and the folder remains with only log entries recorded.
        /// </summary>
        private async Task TryDeleteTempFolder(CancellationToken cancellationToken, DumpExport exporter)
        {
            const int maxRetries = 5;
            for (var retry = 1; retry <= maxRetries; retry++)
            {
                try
                {
                    Directory.Delete(exporter.OutputDirectory, true);
                    break;
                }
                catch (IOException ioException)
                {
                    _log.Error(
                        $"Cannot delete temporary folder. {ioException}. Retry {retry} out of {maxRetries}");
                    await TaskEx.Delay(20, cancellationToken);
                }
            }
        }
        /// <summary>
        /// Runs start, wait, stop and upload against the device. The countdown starts before the
        /// start command so the user sees the timer at once. The finally block sets
        /// _captureLogCompleted on every exit, including the early returns, so the countdown always
        /// ends.
        /// </summary>
        private async Task OnCaptureAccCommand(CancellationToken cancellationToken)
        {
            Model.AccCaptureDir = Settings.Default.AccCaptureDir;
            if (string.IsNullOrEmpty(Model.AccCaptureDir))
            {
                Model.AccCaptureDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            try
            {
                Directory.CreateDirectory(Model.AccCaptureDir);
            }
            catch (Exception)
            {
                _log.Error("Can't create directory");
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("create_dir_fail", "Can not create directory"));
                return;
            }

            _captureLogCompleted = false;
            try
            {
                Messenger.Instance.Send(CommandExecutionNotificationEventArgs.AccCapture(CaptureAccCommand));
                // AccCaptureTime is read as seconds here, and StartCaptureAcc receives the same
                // raw number.
                var captureTime = TimeSpan.FromSeconds(Settings.Default.AccCaptureTime);
                Countdown(captureTime, cancellationToken);

                var startingResult = await _commandExecutor.StartCaptureAcc(Settings.Default.AccCaptureTime, cancellationToken);
                if (startingResult.IsFailure)
                {
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(startingResult.Error));
                    return;
                }

                try
                {
                    // A failure here, including one from cancellation, is caught and logged so the
                    // flow still reaches the stop command.
                    await TaskEx.Delay(captureTime, cancellationToken);
                }
                catch (Exception e)
                {
                    _log.Error("Acc capture canceled", e);
                }

                // Stop and upload use CancellationToken.None, so a cancelled capture still stops
                // the device and fetches what was recorded.
                var stoppingResult = await _commandExecutor.StopCaptureAcc(CancellationToken.None);
                if (stoppingResult.IsFailure)
                {
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(stoppingResult.Error));
                    return;
                }

                // The data is uploaded straight into the acc folder; no configuration file or zip
                // is made for this capture.
                var uploadResult = await _commandExecutor.UploadAccData(Model.AccCaptureDir, CancellationToken.None);
                if (uploadResult.IsFailure)
                {
                    Messenger.Instance.Send(new MessageNotificationEventArgs(NotificationType.Failure, "Failed to save accelerometer data"));
                    return;
                }
                Model.ShowAccOpen = true;
                Messenger.Instance.Send(new HideNotificationEventArgs());
            }
            finally
            {
                _captureLogCompleted = true;
            }
        }

        private async Task OnToggleDoutState(int id, CancellationToken cancellationToken)
        {
            // An unknown id leaves dout null, which matches no case, so nothing is sent. The local
            // state flips before the device command is awaited, and back when the device refuses.
            var dout = Model.Douts.FirstOrDefault(x => x.Id == id);
            switch (dout?.State)
            {
                case DoutState.ON:
                    dout.State = DoutState.OFF;
                    await _commandExecutor.ToggleOffDout(id, cancellationToken)
                        .OnFailure(result => { dout.State = DoutState.ON; Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error)); });
                    break;
                case DoutState.OFF:
                    dout.State = DoutState.ON;
                    await _commandExecutor.ToggleOnDout(id, cancellationToken)
                        .OnFailure(result => { dout.State = DoutState.OFF; Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error)); });
                    break;
            }
        }

        /// <summary>
        /// The three open-folder commands hand the last chosen folder to the shell. These methods
        /// have no await and run synchronously. A failure is only logged and shows the user
        /// nothing.
        /// </summary>
        private async Task OnOpenAccDir(CancellationToken cancellationToken)
        {
            try
            {
                Process.Start(new ProcessStartInfo(Model.AccCaptureDir) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                _log.Error("Can't open directory: " + Model.AccCaptureDir, e);
            }
        }

        private async Task OnOpenDumpDir(CancellationToken cancellationToken)
        {
            try
            {
                Process.Start(new ProcessStartInfo(Model.DumpCaptureDir) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                _log.Error("Can't open directory: " + Model.DumpCaptureDir, e);
            }
        }

        private async Task OnOpenLogDir(CancellationToken cancellationToken)
        {
            try
            {
                Process.Start(new ProcessStartInfo(Model.LogCaptureDir) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                _log.Error("Can't open directory: " + Model.LogCaptureDir, e);
            }
        }

        /// <summary>
        /// There is no upper limit on rows.
        /// </summary>
        private async Task OnAddRow(CancellationToken cancellationToken)
        {
            Model.LlsMeasurements.Add(new LlsMeasurement());
        }

        private async Task OnClearRows(CancellationToken cancellationToken)
        {
            Model.LlsMeasurements.Clear();
            Model.LlsMeasurements.Add(new LlsMeasurement());
            Model.LlsMeasurements.Add(new LlsMeasurement());
            Model.LlsMeasurements.Add(new LlsMeasurement());
            Model.LlsMeasurements.Add(new LlsMeasurement());
        }

        /// <summary>
        /// Removing a row that is not in the list changes nothing. With four rows, removing one
        /// leaves three and a spare brings the count back to four; with six rows, removing one
        /// leaves five and no spare is added.
        /// </summary>
        private async Task OnRemoveRow(LlsMeasurement llsMeasurement, CancellationToken cancellationToken)
        {
            Model.LlsMeasurements.Remove(llsMeasurement);
            //add spare row if rows are less than 4
            if (Model.LlsMeasurements.Count < 4)
            {
                Model.LlsMeasurements.Add(new LlsMeasurement());
            }
        }

        /// <summary>
        /// Needs a selected sensor. It reads the full IO status and takes the first entry whose key
        /// parses as an int equal to SelectedSensor.Id and whose converted value parses as a
        /// double. That reading is stored in the given row and the polynomial is recalculated. If
        /// no entry qualifies, the row is left unchanged and no message is shown.
        /// </summary>
        private async Task OnMeasureLlsCommand(LlsMeasurement llsMeasurement, CancellationToken cancellationToken)
        {
            if (Model.SelectedSensor == null)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("lls_sensor_unselected", "LLS sensor not selected"));
                return;
            }
            var result = await _commandExecutor.OnGetIoStatus(cancellationToken);
            if (result.IsFailure)
            {
                _log.ErrorFormat("Failed to get response: {0}", result.Error);
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("get_data_fail", "Failed to get data"));
                return;
            }
            // Entries with a null key or value are dropped before parsing.
            var responseValues = result.Value.Where(responseValue => responseValue.Key != null)
                                   .Where(responseValue => responseValue.Value != null);
            foreach (var responseValue in responseValues)
            {
                if (!int.TryParse(responseValue.Key.ToString(), out var id) || id != Model.SelectedSensor.Id)
                {
                    continue;
                }
                var statusResponse = (StatusData)responseValue.Value;
                // double.TryParse without a culture argument uses the current culture's number
                // format.
                if (!double.TryParse(statusResponse.ConvertedValue.ToString(), out double deviceValue))
                {
                    continue;
                }
                llsMeasurement.DeviceValue = deviceValue;
                await OnCalculateLlsPolynom(cancellationToken);
                break;
            }
        }

        /// <summary>
        /// Builds one point per row, in row order, with the user value as x and the device reading
        /// as y; rows the user never filled still take part with whatever defaults they hold. If
        /// MathHelpers.CalculatePolynomial reports failure, the previous coefficients stay in the
        /// model.
        /// </summary>
        private async Task OnCalculateLlsPolynom(CancellationToken cancellationToken)
        {
            double[] xPoints = Model.LlsMeasurements.Select(x => x.UserValue).ToArray();
            double[] yPoints = Model.LlsMeasurements.Select(x => x.DeviceValue).ToArray();
            if (!MathHelpers.CalculatePolynomial(xPoints, yPoints, out var a0, out var a1, out var a2, out var a3))
            {
                return;
            }
            //fill text fields with calculated values
            Model.A0Coefficient = a0;
            Model.A1Coefficient = a1;
            Model.A2Coefficient = a2;
            Model.A3Coefficient = a3;
        }

        /// <summary>
        /// Writes a CSV with the four coefficients as "aN, value" lines and two blank lines, then
        /// one "user, device" line per row. Example: a row with user 10 and device 512 becomes "10,
        /// 512". Values are formatted with the current culture.
        /// </summary>
        private async Task OnExportLlsDataCommand(CancellationToken cancellationToken)
        {
            //Calculate polynom again in case text fields are altered
            await OnCalculateLlsPolynom(cancellationToken);
            var sb = new StringBuilder();
            sb.AppendLine($"a0, {Model.A0Coefficient}");
            sb.AppendLine($"a1, {Model.A1Coefficient}");
            sb.AppendLine($"a2, {Model.A2Coefficient}");
            sb.AppendLine($"a3, {Model.A3Coefficient}");
            sb.AppendLine();
            sb.AppendLine();
            foreach (var item in Model.LlsMeasurements)
            {
                sb.AppendLine($"{item.UserValue}, {item.DeviceValue}");
            }
            // The dialog opens in the application folder; closing or cancelling it ends the export
            // without writing and without a message.
            var saveDialog = new SaveFileDialog
            {
                InitialDirectory = AppDomain.CurrentDomain.BaseDirectory,
                Filter = "CSV (*.csv)|*.csv"
            };
            bool? dialogResult = saveDialog.ShowDialog();
            if (dialogResult != true)
            {
                return;
            }
            var fileStore = FileStore.Instance;
            var saved = fileStore.Save(saveDialog.FileName, sb);
            if (!saved)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("save_data_fail", "Failed to save data"));
            }
        }

        /// <summary>
        /// Reports the executor's error on failure, or a fixed "Success" message otherwise.
        /// </summary>
        private async Task OnCheckTsmConnection(CancellationToken cancellationToken)
        {
            var response = await _commandExecutor.OnCheckTsmConnection(cancellationToken);
            Messenger.Instance.Send(response.IsFailure
                ? MessageNotificationEventArgs.Failure(response.Error)
                : MessageNotificationEventArgs.Success("Success"));
        }

        #endregion

        #region -- Public methods --

        /// <summary>
        /// Replaces the sensor list and keeps the selected index only while it is still in range.
        /// Example: index 3 with a new list of 3 sensors becomes 0, while with 5 sensors it stays
        /// 3. An empty list also gives index 0.
        /// </summary>
        public void UpdateLlsSensors(ICollection<LlsSensor> llsSensors)
        {
            var previousValue = Model.SelectedSensorIndex;
            Model.LlsSensors = llsSensors;
            Model.SelectedSensorIndex = llsSensors.Count <= previousValue
                ? 0
                : previousValue;
        }
        #endregion
    }
}

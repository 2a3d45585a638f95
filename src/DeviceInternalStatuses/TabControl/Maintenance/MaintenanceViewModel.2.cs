using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.DeviceInternalStatuses.Douts;
using NORBETRA.Configurator.Properties;
using NORBETRA.Portation;
using log4net;
using Microsoft.Win32;
using SerialPortWrapper;
using Jalterex.WPF.Base;
using Jalterex.Functional;
using Jalterex.Wpf.Localization;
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
using Configuration.Generator;
using Unity;

namespace NORBETRA.Configurator.DeviceInternalStatuses.TabControl.Maintenance
{
    public class MaintenanceViewModel : ViewModelAbstract<MaintenanceModel>
    {
        private MaintenanceModel _model;
        private readonly CurrentDevice _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice");
        private readonly ICommunication _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor");

        private bool _captureLogCompleted;

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()
            .DeclaringType);

        private readonly IConfigurationProvider _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();

        public MaintenanceViewModel()
        {
            Model = new MaintenanceModel();
            // The table starts with four empty rows. ClearRows and RemoveRow keep at least four,
            // one per coefficient a0..a3.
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
        }          

        public AsyncCommand<int> ToggleDoutStateAsyncCommand { get; }

        public AsyncCommand OpenLogDir { get; }

        public AsyncCommand OpenDumpDir { get; }

        public AsyncCommand OpenAccDir { get; }

        public AsyncCommand CaptureLogCommand { get; }

        public AsyncCommand CaptureDumpCommand { get; }

        public AsyncCommand CaptureAccCommand { get; }

        public AsyncCommand AddRow { get; }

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

        private async Task OnCaptureLogCommand(CancellationToken cancellationToken)
        {              
            // Log and dump captures share the LogCaptureDumpDir setting. An empty setting falls
            // back to My Documents.
            Model.LogCaptureDir = Settings.Default.LogCaptureDumpDir;

            if (string.IsNullOrEmpty(Model.LogCaptureDir))
            {
                Model.LogCaptureDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }

            try
            {
                Directory.CreateDirectory(Model.LogCaptureDir);
            }
            catch (Exception)
            {
                Log.Error("Can't create directory");
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.create_dir_fail", null, "Can not create directory")));
                return;
            }

            // Must be reset before Countdown starts. Otherwise a true value left by an earlier
            // capture would end the countdown loop at once.
            _captureLogCompleted = false;

            // LogCaptureTime is read as minutes here, while AccCaptureTime is read as seconds.
            TimeSpan logCaptureTime = TimeSpan.FromMinutes(Settings.Default.LogCaptureTime);

            LogExport logExport = new LogExport(_currentDevice.FmType, _currentDevice.Imei, Model.LogCaptureDir);

            try
            {
                Directory.CreateDirectory(logExport.OutputDirectory);
            }
            catch (Exception)
            {
                Log.Error("Can't create output directory");
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.create_dir_fail", null, "Can not create directory")));
                return;
            }

            Messenger.Instance.Send(CommandExecutionNotificationEventArgs.LogCapture(CaptureLogCommand));

            // Not awaited, so the countdown runs alongside CaptureLog and stops when the flag
            // below is set.
            Countdown(logCaptureTime, cancellationToken);

            var result = await _commandExecutor.CaptureLog(logCaptureTime, cancellationToken);

            if (result.IsSuccess)
            {
                TextFileWriter fileWriter = new TextFileWriter(logExport.LogPath);
                fileWriter.Write(result.Value.ToString());
                fileWriter.Save();

                var config = _configurationProvider.Provide();
                await _commandExecutor.OnStoreConfigurationToFileAsyncCommand(config, logExport.CfgPath, cancellationToken);

                // The configuration is written into the output directory before compression, so
                // the zip holds both the log and the config. The folder is then deleted, leaving
                // only the zip.
                FileStore.Instance.CompressFolder(logExport.ZipPath, null, logExport.OutputDirectory);
                Directory.Delete(logExport.OutputDirectory, true);
                Messenger.Instance.Send(new HideNotificationEventArgs());
                Model.ShowLogOpen = true;
            }
            else
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error));
                Model.ShowLogOpen = false;
            }

            // Set after both success and failure so the countdown loop ends.
            _captureLogCompleted = true;
        }

        /// <summary>
        /// Fire-and-forget method. It runs until _captureLogCompleted is set or the token is
        /// cancelled, sending the remaining time every 100 ms. Exceptions, including a cancelled
        /// delay, are logged here because an async void method has no caller to observe them.
        /// </summary>
        private async void Countdown(TimeSpan logCaptureTime, CancellationToken cancellationToken)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                while (!cancellationToken.IsCancellationRequested && !_captureLogCompleted)
                {
                    // The cast truncates toward zero. For example, 5 minutes minus 12.4 s elapsed
                    // gives 287. After the capture time has passed the value goes negative, and it
                    // keeps being sent until the flag is set.
                    var timeLeft = (int)(logCaptureTime - sw.Elapsed).TotalSeconds;
                    Messenger.Instance.Send(new CaptureLogEventArgs(timeLeft));
                    await TaskEx.Delay(100, cancellationToken);
                }
            }
            catch (Exception e)
            {
                Log.Error("Stopwatch error", e);
            }
            finally
            {
                sw.Stop();
            }           
        }

        private async Task OnCaptureDumpCommand(CancellationToken cancellationToken)
        {
            Model.DumpCaptureDir = Settings.Default.LogCaptureDumpDir;

            if (string.IsNullOrEmpty(Model.DumpCaptureDir))
            {
                Model.DumpCaptureDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }

            try
            {
                Directory.CreateDirectory(Model.DumpCaptureDir);
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Can't create directory. {0}", e);
			    Messenger.Instance.Send(MessageNotificationEventArgs
                    .Failure(LanguageDictionary.Current.Translate("notification.create_dir_fail", null, "Can not create directory")));
                return;
            }

            var dumpExport = new DumpExport(_currentDevice.FmType, _currentDevice.Imei, Model.DumpCaptureDir);

            try
            {
                Directory.CreateDirectory(dumpExport.OutputDirectory);
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Can't create output directory. {0}", e);
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.create_dir_fail", null, "Can not create directory")));
                return;
            }

            Messenger.Instance.Send(CommandExecutionNotificationEventArgs.DumpCapture(CaptureDumpCommand));
            // The device data is written straight into the per-capture output directory. That
            // directory is compressed once the config file has been added.
            Result result = await _commandExecutor.CaptureDump(dumpExport.OutputDirectory, cancellationToken);

            if (result.IsSuccess)
            {
                var config = _configurationProvider.Provide();
                await _commandExecutor.OnStoreConfigurationToFileAsyncCommand(config, dumpExport.CfgPath, cancellationToken);

                FileStore.Instance.CompressFolder(dumpExport.ZipPath, null, dumpExport.OutputDirectory);

                await TryDeleteTempFolder(cancellationToken, dumpExport);

                Messenger.Instance.Send(new HideNotificationEventArgs());
                Model.ShowDumpOpen = true;
            }
            else
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error));
                Model.ShowDumpOpen = false;
            }
        }

        /// <summary>
        /// Makes up to 5 attempts, 20 ms apart, so at most about 80 ms of waiting. Only IOException
        /// is retried. After the fifth failure the folder stays and nothing is shown to the user.
        /// Cancellation during a delay throws out of this method.
        /// </summary>
        private static async Task TryDeleteTempFolder(CancellationToken cancellationToken, DumpExport dumpExport)
        {
            int retry = 1;
            while (retry <= 5)
            {
                try
                {
                    Directory.Delete(dumpExport.OutputDirectory, true);
                    break;
                }
                catch (IOException e)
                {
                    Log.Error($"Cannot delete temporary folder. {e}. Retry {retry} out of {5}");
                    await TaskEx.Delay(20, cancellationToken);
                }

                retry++;
            }
        }

        private async Task OnCaptureAccCommand(CancellationToken cancellationToken)
        {
            Model.AccCaptureDir = Settings.Default.AccCaptureDir;

            if (string.IsNullOrEmpty(Model.AccCaptureDir))
            {
                Model.AccCaptureDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }

            try
            {
                Directory.CreateDirectory(Model.AccCaptureDir);
            }
            catch (Exception)
            {
                Log.Error("Can't create directory");
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.create_dir_fail", null, "Can not create directory")));
                return;
            }
            // Uses the same flag as log capture. The finally block sets it on every exit path,
            // including failures, so Countdown always stops.
            _captureLogCompleted = false;
            try
            {
                Messenger.Instance.Send(CommandExecutionNotificationEventArgs.AccCapture(CaptureAccCommand));

                var captureTime = TimeSpan.FromSeconds(Settings.Default.AccCaptureTime);
                Countdown(captureTime, cancellationToken);

                var startCaptureResult = await _commandExecutor.StartCaptureAcc(Settings.Default.AccCaptureTime, cancellationToken);
                if (startCaptureResult.IsFailure)
                {
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(startCaptureResult.Error));
                    return;
                }

                try
                {
                    // Waits the full capture time on this side. The device was given the same
                    // value, in seconds, when capture started. A cancelled wait is caught and
                    // logged, so execution still continues to the stop step.
                    await TaskEx.Delay(captureTime, cancellationToken);
                }
                catch (Exception e)
                {
                    Log.Error("Acc capture canceled", e);
                }

                // Uses CancellationToken.None so the device is still told to stop, and the data is
                // still uploaded, even after the user cancelled.
                var stopCaptureResult = await _commandExecutor.StopCaptureAcc(CancellationToken.None);
                if (stopCaptureResult.IsFailure)
                {
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(stopCaptureResult.Error));
                    return;
                }

                // Uploads straight into AccCaptureDir. Unlike log and dump capture, no per-capture
                // folder or zip is made here.
                var dataUploadResult = await _commandExecutor.UploadAccData(Model.AccCaptureDir, CancellationToken.None);
                if (dataUploadResult.IsFailure)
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
            // An unknown id gives null. The null-conditional switch then matches no case, and
            // nothing is sent.
            Dout dout = Model.Douts.FirstOrDefault(x => x.Id == id);

            switch (dout?.State)
            {
                // The shown state is flipped before the command is sent. The command result is not
                // checked, so the state is not rolled back if the command fails.
                case DoutState.ON:
                    dout.State = DoutState.OFF;
                    await _commandExecutor.ToggleOffDout(id, cancellationToken);
                    break;
                case DoutState.OFF:
                    dout.State = DoutState.ON;
                    await _commandExecutor.ToggleOnDout(id, cancellationToken);
                    break;
            }
        }

        private async Task OnOpenAccDir(CancellationToken cancellationToken)
        {
            try
            {
                Process.Start(Model.AccCaptureDir);
            }
            catch (Exception e)
            {
                Log.Error($"Can't open directory: {Model.AccCaptureDir}", e);
            }
        }

        private async Task OnOpenDumpDir(CancellationToken cancellationToken)
        {
            try
            {
                Process.Start(Model.DumpCaptureDir);
            }
            catch (Exception e)
            {
                Log.Error($"Can't open directory: {Model.DumpCaptureDir}", e);
            }
        }

        private async Task OnOpenLogDir(CancellationToken cancellationToken)
        {
            try
            {
                Process.Start(Model.LogCaptureDir);
            }
            catch (Exception e)
            {
                Log.Error($"Can't open directory: {Model.LogCaptureDir}", e);
            }
        }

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

        private async Task OnRemoveRow(LlsMeasurement llsMeasurement, CancellationToken cancellationToken)
        {
            Model.LlsMeasurements.Remove(llsMeasurement);
            // Re-adding one row is enough, because a single removal lowers the count by at most
            // one.
            if (Model.LlsMeasurements.Count < 4)
                Model.LlsMeasurements.Add(new LlsMeasurement());
        }

        private async Task OnMeasureLlsCommand(LlsMeasurement llsMeasurement, CancellationToken cancellationToken)
        {
            if (Model.SelectedSensor == null)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.lls_sensor_unselected", null, "LLS sensor not selected")));
                return;
            }

            var responses = await _commandExecutor.OnGetIoStatus(cancellationToken);
            if (responses.IsFailure)
            {
                Log.ErrorFormat("Failed to get response: {0}", responses.Error);
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.get_data_fail", null, "Failed to get data")));
                return;
            }
            var statusDataList =
                responses.Value.Where(responseValue => responseValue.Key != null).Where(responseValue => responseValue.Value != null);

            foreach (var responseValue in statusDataList)
            {
                // Keys and converted values are compared through their string forms. The first
                // parseable match for the selected sensor fills the row and refits the polynomial.
                // If nothing matches, the row stays unchanged and no message is shown.
                if (int.TryParse(responseValue.Key.ToString(), out int sensorId) && sensorId == Model.SelectedSensor.Id)
                {
                    StatusData statusData = (StatusData)responseValue.Value;
                    if (double.TryParse(statusData.ConvertedValue.ToString(), out double value))
                    {
                        llsMeasurement.DeviceValue = value;

                        await OnCalculateLlsPolynom(cancellationToken);
                        return;
                    }
                }
            }
        }

        private async Task OnCalculateLlsPolynom(CancellationToken cancellationToken)
        {
            // X is the user-entered value and Y is the device reading, paired by row order. If the
            // fit fails, the previous coefficients stay in the model.
            double[] xValues = Model.LlsMeasurements.Select(x => x.UserValue).ToArray();
            double[] yValues = Model.LlsMeasurements.Select(x => x.DeviceValue).ToArray();
            if (!MathHelpers.CalculatePolynomial(xValues, yValues, out double a0, out double a1, out double a2, out double a3))
                return;

            Model.A0Coefficient = a0;
            Model.A1Coefficient = a1;
            Model.A2Coefficient = a2;
            Model.A3Coefficient = a3;
        }

        private async Task OnExportLlsDataCommand(CancellationToken cancellationToken)
        {
          // Refits first so the exported coefficients match the rows. If fitting fails, the last
          // stored coefficients are written instead.
          await OnCalculateLlsPolynom(cancellationToken);

          StringBuilder sb = new StringBuilder();

          // The file layout is four "name, value" lines, two blank lines, then one "user, device"
          // line per row. Numbers use current-culture formatting, so a comma decimal separator
          // would also appear inside values.
          sb.AppendLine($"a0, {Model.A0Coefficient}");
          sb.AppendLine($"a1, {Model.A1Coefficient}");
          sb.AppendLine($"a2, {Model.A2Coefficient}");
          sb.AppendLine($"a3, {Model.A3Coefficient}");
          sb.AppendLine();
          sb.AppendLine();

          foreach (LlsMeasurement l in Model.LlsMeasurements)
            sb.AppendLine($"{l.UserValue}, {l.DeviceValue}");

          // Cancelling the dialog returns silently, after the coefficients have already been
          // updated.
          var dlg = new SaveFileDialog { InitialDirectory = AppDomain.CurrentDomain.BaseDirectory, Filter = "CSV (*.csv)|*.csv" };
          if (dlg.ShowDialog() != true) return;           

          if (!FileStore.Instance.Save(dlg.FileName, sb))
            Messenger.Instance.Send(MessageNotificationEventArgs.Failure(
                          LanguageDictionary.Current.Translate("notification.save_data_fail", null,
                              "Failed to save data")));
        }

        private async Task OnCheckTsmConnection(CancellationToken cancellationToken)
        {
            var response = await _commandExecutor.OnCheckTsmConnection(cancellationToken);

            Messenger.Instance.Send(response.IsFailure ?
                    MessageNotificationEventArgs.Failure(response.Error)
                  : MessageNotificationEventArgs.Success("Success")
            );
        }

        public void UpdateLlsSensors(ICollection<LlsSensor> llsSensors)
        {
            int currentlySelectedIndex = Model.SelectedSensorIndex;
            Model.LlsSensors = llsSensors;
            // Keeps the selection while the index is still inside the new list, and otherwise
            // resets it to 0. For example, index 5 with 3 sensors becomes 0.
            Model.SelectedSensorIndex = llsSensors.Count <= currentlySelectedIndex ? 0 : currentlySelectedIndex;
        }
    }
}

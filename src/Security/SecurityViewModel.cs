using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using NORBETRA.Configurator.Properties;
using log4net;
using Microsoft.Win32;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Communication;
using UI.Core.Communication.Events;
using UI.Core.Communication.Events.Notification;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.DeviceDataExport;
using UI.Core.EventMessenger;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using UI.Core.ValidationRules;
using NORBETRA.Portation;

namespace NORBETRA.Configurator.Security
{
    public class SecurityViewModel : ViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private CancellationTokenSource _cancellationTokenSource;
        private ICommunication _commandExecutor;
        private SimPinModel _currentSimPinModel;
        private SimPinModel _sim1Model;
        private SimPinModel _sim2Model;
        private KeywordModel _keywordModel;
        private CertificateFilesModel _certificateFileModel;
        private string _simUnlockCode;
        private string _iccidActivationCode;
        private bool _isIccidActivationCodeValid;
        public CurrentDevice CurrentDevice { get; set; }
        public SimPinModel CurrentSimPinModel
        {
            get => _currentSimPinModel;
            set => SetProperty(ref _currentSimPinModel, value);
        }
        public SimPinModel Sim1Model
        {
            get => _sim1Model;
            set => SetProperty(ref _sim1Model, value);
        }
        public SimPinModel Sim2Model
        {
            get => _sim2Model;
            set => SetProperty(ref _sim2Model, value);
        }
        public KeywordModel KeywordModel
        {
            get => _keywordModel;
            set => SetProperty(ref _keywordModel, value);
        }
        public CertificateFilesModel CertificateFilesModel
        {
            get => _certificateFileModel;
            set => SetProperty(ref _certificateFileModel, value);
        }

        public string SimUnlockCode
        {
            get => _simUnlockCode;
            set => SetProperty(ref _simUnlockCode, value);
        }

        public string IccidActivationCode
        {
            get => _iccidActivationCode;
            set
            {
                SetProperty(ref _iccidActivationCode, value);
                ValidateProperty();
            }
        }

        public bool IsIccidActivationCodeValid
        {
            get => _isIccidActivationCodeValid;
            set => SetProperty(ref _isIccidActivationCodeValid, value);
        }

        private void ValidateProperty([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(IccidActivationCode))
            {
                var validator = new IccidActivationCodeValidationRule();
                // Null or empty codes are invalid before the rule runs. This flag alone enables
                // both the bind and unbind commands.
                IsIccidActivationCodeValid = (!string.IsNullOrEmpty(IccidActivationCode)
                                             && validator.Validate(IccidActivationCode, System.Globalization.CultureInfo.CurrentCulture).IsValid);
            }
        }
        public SecurityViewModel()
        {
            EnterPinAsyncCommand = new AsyncCommand(OnEnterPinAsyncCommand, EnterPinCanExecute);
            EnablePinProtectionAsyncCommand = new AsyncCommand(OnEnablePinProtectionAsyncCommand, EnablePinCanExecute);
            DisablePinProtectionAsyncCommand = new AsyncCommand(OnDisablePinProtectionAsyncCommand, DisablePinCanExecute);
            ChangePinAsyncCommand = new AsyncCommand(OnChangePinAsyncCommand, ChangePinCanExecute);
            ToggleActiveSimAsyncCommand = new AsyncCommand(OnToggleActiveSimAsyncCommand);
            SetKeywordAsyncCommand = new AsyncCommand(OnSetKeywordAsyncCommand, () => KeywordModel.SetKeywordValid);
            RemoveKeywordAsyncCommand = new AsyncCommand(OnRemoveKeywordAsyncCommand, () => !string.IsNullOrEmpty(KeywordModel.RemoveKeyword));
            ChangeKeywordAsyncCommand = new AsyncCommand(OnChangeKeywordAsyncCommand, () => KeywordModel.ChangeNewKeywordValid && KeywordModel.ChangeOldKeywordValid);
            UploadCertificateFilesAsyncCommand = new AsyncCommand(OnUploadCertificateFiles);
            DownloadCertificateFilesAsyncCommand = new AsyncCommand(OnDownloadCertificateFiles, CanDownloadDeleteFiles);
            DeleteCertificateFilesAsyncCommand = new AsyncCommand(OnDeleteCertificateFiles, CanDownloadDeleteFiles);

            UnlockSimCardCommand = new AsyncCommand(OnUnlockSimCard);
            BindIccidAsyncCommand = new AsyncCommand(OnIccidBind, CanExecuteBindIccid);
            UnbindIccidAsyncCommand = new AsyncCommand(OnIccidUnbind, CanExecuteUnbindIccid);

            OpenDirectoryAsyncCommand = new AsyncCommand(OnOpenDirectory);

            // Unsubscribes by type first, so creating the view model again does not leave two
            // handlers per event.
            Messenger.Instance.UnSubscribe<KeywordSetEventArgs>(GetType());
            Messenger.Instance.UnSubscribe<KeywordChangedEventArgs>(GetType());
            // Keyword set and change events can also come from outside this page. They go through
            // the same result handlers as the page's own commands.
            Messenger.Instance.Subscribe<KeywordSetEventArgs>(GetType(), x => AfterSetKeyword(x.KeywordInfo));
            Messenger.Instance.Subscribe<KeywordChangedEventArgs>(GetType(), x => AfterChangeKeyword(x.KeywordInfo));
        }

        private async Task OnOpenDirectory(CancellationToken cancellationToken)
        {
            var currentDir = string.IsNullOrEmpty(Settings.Default.DownloadedCertificatesSaveDir)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Downloaded certificates")
                : Settings.Default.DownloadedCertificatesSaveDir;

            try
            {
                await Task.Run(() => Process.Start(new ProcessStartInfo(currentDir) { UseShellExecute = true }));
            }
            catch (Exception ex)
            {
                Log.Error($"Could not open directory {currentDir}", ex);
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LocalizableStrings.Notification_Open_directory_fail()));
            }
        }

        private async Task OnUnlockSimCard(CancellationToken cancellationToken)
        {
            // The unlock request is sent only to devices that report the ResetSpecId feature.
            // Success is announced with a ResetSpecIdEventArgs message for other listeners.
            if (!CurrentDevice.StatusProtocolFeatures.HasFlag(StatusProtocolFeatures.ResetSpecId))
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LocalizableStrings.Notification_Not_Supported()));
                Log.Error("Current device does not support ResetSpecId command.");
                return;
            }
            var result = await _commandExecutor.UnlockSimCardCommand(SimUnlockCode, cancellationToken);
            if (result.IsFailure)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error));
                return;
            }
            Messenger.Instance.Send(new ResetSpecIdEventArgs());
        }

        private async Task OnIccidBind(CancellationToken cancellationToken)
        {
            if (!CurrentDevice.StatusProtocolFeatures.HasFlag(StatusProtocolFeatures.IccidBindingSupported))
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LocalizableStrings.Messages_Feature_Not_Supported_By_Device()));
                Log.Error("Current device does not support IccidBindingSupported command.");
                return;
            }
            var result = await _commandExecutor.BindIccid(IccidActivationCode, cancellationToken);
            // The code is cleared whether or not the command worked. Its setter re-runs
            // validation, so both bind buttons turn off until a new code is typed.
            IccidActivationCode = null;
            if (result.IsSuccess)
            {
                // A transport success still carries a device reply. Only the Success return code
                // marks the device as bound. Other codes and parse errors are shown as failures.
                var parsedValue = UI.Core.Communication.Responses.AdvancedResponses.Parsers.IccidBindResponseParser.GetValue(result.Value);
                if(parsedValue.IsSuccess)
                {
                    if (parsedValue.Value == IccidBindReturnCode.Success)
                    {
                        CurrentDevice.IccidBindStatus = IccidBindStatus.Enabled;
                        return;
                    }

                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LocalizableStrings.Messages_Failed_To_Bind_Device_With_Iccid()));
                    return;
                }
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(parsedValue.Error));
                return;
            }
            Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error));
        }

        private async Task OnIccidUnbind(CancellationToken cancellationToken)
        {
            if (!CurrentDevice.StatusProtocolFeatures.HasFlag(StatusProtocolFeatures.IccidBindingSupported))
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LocalizableStrings.Messages_Feature_Not_Supported_By_Device()));
                Log.Error("Current device does not support IccidBindingSupported command.");
                return;
            }
            // Unbinding sends the same activation code through the unlock command. Only the
            // Success return code marks binding as disabled.
            var result = await _commandExecutor.UnlockIccid(IccidActivationCode, cancellationToken);
            IccidActivationCode = null;
            if (result.IsSuccess)
            {
                var parsedValue = UI.Core.Communication.Responses.AdvancedResponses.Parsers.IccidUnlockResponseParser.GetValue(result.Value);
                if (parsedValue.IsSuccess)
                {
                    if (parsedValue.Value == IccidUnlockReturnCode.Success)
                    {
                        CurrentDevice.IccidBindStatus = IccidBindStatus.Disabled;
                        return;
                    }

                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LocalizableStrings.Messages_Failed_To_Unbind_Device_With_Iccid()));
                    return;
                }
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(parsedValue.Error));
                return;
            }
            Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error));
        }

        public override void RunTimeConstructor()
        {
            _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor", false);
            CurrentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice", false);
            Sim1Model = new SimPinModel(1);
            Sim2Model = new SimPinModel(2);
            KeywordModel = new KeywordModel();
            CertificateFilesModel = new CertificateFilesModel();
        }

        public override void DesignTimeConstructor()
        {
            _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor", false);
            Sim1Model = new SimPinModel(1);
            Sim2Model = new SimPinModel(2);
            KeywordModel = new KeywordModel();
            Sim1Model.SimStatus = SimStatus.PinNeed;
            Sim1Model.EnterPin = "rrrr";
            Sim1Model.EnablePin = "5555";
            Sim1Model.Active = true;
            Sim1Model.ShowError = true;
            Sim1Model.Message = "Error";
            Sim1Model.RetryLeft = 2;

            Sim2Model.Active = false;
            Sim2Model.SimStatus = SimStatus.Absent;
            Sim2Model.EnterPin = "rrrr";
            Sim2Model.EnablePin = "5555";
            Sim2Model.Active = false;
            Sim2Model.ShowError = true;
            Sim2Model.Message = "Error";
            Sim2Model.RetryLeft = 2;
            CurrentSimPinModel = Sim1Model;

            KeywordModel.KeywordSupported = true;
        }

        #region Commands
        public AsyncCommand EnterPinAsyncCommand { get; }
        public AsyncCommand EnablePinProtectionAsyncCommand { get; }
        public AsyncCommand DisablePinProtectionAsyncCommand { get; }
        public AsyncCommand ChangePinAsyncCommand { get; }
        public AsyncCommand ToggleActiveSimAsyncCommand { get; }
        public AsyncCommand SetKeywordAsyncCommand { get; }
        public AsyncCommand RemoveKeywordAsyncCommand { get; }
        public AsyncCommand ChangeKeywordAsyncCommand { get; }
        public AsyncCommand UploadCertificateFilesAsyncCommand { get; set; }
        public AsyncCommand DownloadCertificateFilesAsyncCommand { get; set; }
        public AsyncCommand DeleteCertificateFilesAsyncCommand { get; set; }
        public AsyncCommand OpenDirectoryAsyncCommand { get; set; }
        public AsyncCommand UnlockSimCardCommand { get; set; }
        public AsyncCommand BindIccidAsyncCommand { get; set; }
        public AsyncCommand UnbindIccidAsyncCommand { get; set; }
        #endregion
        #region Actions

        /// <summary>
        /// SIM1 wins when both are marked Active. With neither active, nothing can run. The same
        /// rule applies to the three checks below.
        /// </summary>
        private bool EnterPinCanExecute()
        {
            SimPinModel model;
            if (Sim1Model.Active)
            {
                model = Sim1Model;
            }
            else if (Sim2Model.Active)
            {
                model = Sim2Model;
            }
            else
            {
                return false;
            }

            // The button is disabled while one attempt is left (RetryLeft 1), so the last try
            // cannot be spent from here. RetryLeft 0, which UpdateSimCardsStatus sets briefly,
            // also disables it.
            return !string.IsNullOrEmpty(model.EnterPin) && model.RetryLeft > 1;
        }

        private bool EnablePinCanExecute()
        {
            SimPinModel model;
            if (Sim1Model.Active)
            {
                model = Sim1Model;
            }
            else if (Sim2Model.Active)
            {
                model = Sim2Model;
            }
            else
            {
                return false;
            }

            return !string.IsNullOrEmpty(model.EnablePin) && model.RetryLeft > 1;
        }

        private bool DisablePinCanExecute()
        {
            SimPinModel model;
            if (Sim1Model.Active)
            {
                model = Sim1Model;
            }
            else if (Sim2Model.Active)
            {
                model = Sim2Model;
            }
            else
            {
                return false;
            }

            return !string.IsNullOrEmpty(model.DisablePin) && model.RetryLeft > 1;
        }

        private bool ChangePinCanExecute()
        {
            SimPinModel model;
            if (Sim1Model.Active)
            {
                model = Sim1Model;
            }
            else if (Sim2Model.Active)
            {
                model = Sim2Model;
            }
            else
            {
                return false;
            }

            return !string.IsNullOrEmpty(model.ChangePin1) && !string.IsNullOrEmpty(model.ChangePin2) && model.RetryLeft > 1;
        }

        private bool CanDownloadDeleteFiles()
        {
            return (CertificateFilesModel.CertificatesInDevice != null) && CertificateFilesModel.CertificatesInDevice.Any(file => file.IsChecked);
        }

        private bool CanExecuteUnbindIccid()
        {
            return IsIccidActivationCodeValid;
        }

        private bool CanExecuteBindIccid()
        {
            return IsIccidActivationCodeValid;
        }

        private async Task OnSetKeywordAsyncCommand(CancellationToken cancellationToken)
        {
            // Clears the previous success or error state before the device call, so stale messages
            // never mix with the new result.
            KeywordModel.Reset();
            await _commandExecutor.SetKeyword(KeywordModel.SetKeywordText, KeywordModel.SetKeywordTextRepeat, cancellationToken)
                .OnSuccess(AfterSetKeyword)
                .OnFailure(() =>
                {
                    KeywordModel.ShowError = true;
                    KeywordModel.Message = LocalizableStrings.Label_Unknown_error();
                });
        }

        private void AfterSetKeyword(KeywordInfo info)
        {
            if (info.ResultSuccess)
            {
                KeywordModel.ShowSuccess = true;
                KeywordModel.Message = LocalizableStrings.Label_Keyword_set();
            }
            else
            {
                KeywordModel.ShowError = true;
                KeywordModel.Message = LocalizableStrings.Label_Failed_to_set_keyword();
            }
            KeywordModel.IsAuthorized = info.IsAuthorized;
            KeywordModel.IsLocked = info.IsLocked;
            KeywordModel.IsSecured = info.IsSecured;
            KeywordModel.RetryLeft = info.RetryLeft;
            // Entered keyword text is cleared whatever the result, so a failed attempt has to be
            // typed again.
            KeywordModel.SetKeywordText = string.Empty;
            KeywordModel.SetKeywordTextRepeat = string.Empty;
        }

        private async Task OnRemoveKeywordAsyncCommand(CancellationToken cancellationToken)
        {
            KeywordModel.Reset();
            
            // Calling change with the same old and new keyword checks that the entered keyword is
            // correct before removing it. Removal runs only if the device accepted that check.
            var canDisableKeywordResult = await _commandExecutor.ChangeKeyword(KeywordModel.RemoveKeyword, KeywordModel.RemoveKeyword, cancellationToken);
            
            if (canDisableKeywordResult.IsFailure)
            {
                KeywordModel.ShowError = true;
                KeywordModel.Message = LocalizableStrings.Label_Failed_to_remove_keyword();
                return;
            }

            if (!canDisableKeywordResult.Value.ResultSuccess)
            {
                KeywordModel.ShowError = true;
                KeywordModel.Message = LocalizableStrings.Label_Failed_to_remove_keyword();
                return;
            }

            await _commandExecutor.RemoveKeyword(cancellationToken)
                .OnSuccess(info =>
                {
                    if (info.ResultSuccess)
                    {
                        KeywordModel.ShowSuccess = true;
                        KeywordModel.Message = LocalizableStrings.Label_Keyword_removed();
                    }
                    else
                    {
                        KeywordModel.ShowError = true;
                        KeywordModel.Message = LocalizableStrings.Label_Failed_to_remove_keyword();
                    }
                    KeywordModel.IsAuthorized = info.IsAuthorized;
                    KeywordModel.IsLocked = info.IsLocked;
                    KeywordModel.IsSecured = info.IsSecured;
                    KeywordModel.RetryLeft = info.RetryLeft;
                    KeywordModel.RemoveKeyword = string.Empty;
                })
                .OnFailure(() =>
                {
                    KeywordModel.ShowError = true;
                    KeywordModel.Message = LocalizableStrings.Label_Unknown_error();
                });
        }

        private async Task OnChangeKeywordAsyncCommand(CancellationToken cancellationToken)
        {
            KeywordModel.Reset();
            await _commandExecutor.ChangeKeyword(KeywordModel.ChangeOldKeyword, KeywordModel.ChangeNewKeyword, cancellationToken)
                .OnSuccess(AfterChangeKeyword)
                .OnFailure(() =>
                {
                    KeywordModel.ShowError = true;
                    KeywordModel.Message = LocalizableStrings.Label_Unknown_error();
                });
        }

        private void AfterChangeKeyword(KeywordInfo info)
        {
            if (info.ResultSuccess)
            {
                KeywordModel.ShowSuccess = true;
                KeywordModel.Message = LocalizableStrings.Label_Keyword_changed();
            }
            else
            {
                KeywordModel.ShowError = true;
                KeywordModel.Message = LocalizableStrings.Label_Failed_to_change_keyword();
            }
            KeywordModel.IsAuthorized = info.IsAuthorized;
            KeywordModel.IsLocked = info.IsLocked;
            KeywordModel.IsSecured = info.IsSecured;
            KeywordModel.RetryLeft = info.RetryLeft;
            KeywordModel.ChangeOldKeyword = string.Empty;
            KeywordModel.ChangeNewKeyword = string.Empty;
        }

        private async Task OnToggleActiveSimAsyncCommand(CancellationToken cancellationToken)
        {
            await SimPinOperation(SimPinOperationCode.ToggleActiveSim, null, null, cancellationToken);
        }

        private async Task OnChangePinAsyncCommand(CancellationToken cancellationToken)
        {
            await SimPinOperation(SimPinOperationCode.ChangePin, CurrentSimPinModel.ChangePin1, CurrentSimPinModel.ChangePin2, cancellationToken);
        }

        private async Task OnDisablePinProtectionAsyncCommand(CancellationToken cancellationToken)
        {
            await SimPinOperation(SimPinOperationCode.DisablePinProtection, CurrentSimPinModel.DisablePin, null, cancellationToken);
        }

        private async Task OnEnablePinProtectionAsyncCommand(CancellationToken cancellationToken)
        {
            await SimPinOperation(SimPinOperationCode.EnablePinProtection, CurrentSimPinModel.EnablePin, null, cancellationToken);
        }

        private async Task OnEnterPinAsyncCommand(CancellationToken cancellationToken)
        {
            var result = await SimPinOperation(SimPinOperationCode.EnterPin, CurrentSimPinModel.EnterPin, null, cancellationToken);
            if (result.IsFailure)
            {
                return;
            }
            int counter = 0;
            // Up to 150 rounds of a 100 ms delay give about 15 seconds, plus the time each device
            // info call takes. It stops early once the SIM leaves Entering and Init. A failed read
            // still uses up a round.
            while (counter < 150) //wait 15 sek
            {
                counter++;
                // This delay is not inside a try, so cancellation here ends the command with an
                // exception rather than returning quietly.
                await TaskEx.Delay(100, cancellationToken);
                var deviceInfoResult = await _commandExecutor.OnGetDeviceInfo(cancellationToken);
                if (deviceInfoResult.IsFailure)
                {
                    continue;
                }

                // Sim is 1 or 2, set when the models are built; anything other than 1 reads the
                // SIM2 status.
                SimStatus status = (CurrentSimPinModel.Sim == 1)
                    ? (SimStatus)deviceInfoResult.Value.Sim1Status
                    : (SimStatus)deviceInfoResult.Value.Sim2Status;
                CurrentSimPinModel.SimStatus = status;
                CurrentSimPinModel.SimLockEnabled = deviceInfoResult.Value.ActiveSimLockEnabled;
                CurrentSimPinModel.RetryLeft = deviceInfoResult.Value.ActiveSimRetryLeft;
                if (status != SimStatus.Entering
                    && status != SimStatus.Init)
                {
                    break;
                }
            }
        }

        private async Task OnUploadCertificateFiles(CancellationToken cancellationToken)
        {
            Log.Info($"Will be uploading certificate files to device");
            var openFileDialog = new OpenFileDialog
            {
                Filter = @"Certificate files (*.pem, *.pem.crt, *.key) | *.pem; *.pem.crt; *.key;",
                InitialDirectory = @"C:\",
                Title = @"Select certificate files that will be uploaded to device",
                Multiselect = true
            };
            
            var showDialogResult = openFileDialog.ShowDialog();
            // A closed dialog gives null, not false. Only an explicit cancel returns here.
            if (showDialogResult == false)
            {
                return;
            }
            
            Messenger.Instance.Send(CommandExecutionNotificationEventArgs.FilesUploading(UploadCertificateFilesAsyncCommand));
            var uploadingResult = await _commandExecutor.UploadCertificateFilesToDevice(openFileDialog.FileNames, cancellationToken);
            
            if (uploadingResult.IsFailure)
            {
                Log.Error($"Failed to upload certificate files. {uploadingResult.Error}");
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(uploadingResult.Error));
            }
            else
            {
                Log.Info("Finished uploading certificate files");
                Messenger.Instance.Send(MessageNotificationEventArgs.Success("Certificate files were successfully uploaded to the device"));
            }
        }

        private async Task OnDownloadCertificateFiles(CancellationToken cancellationToken)
        {
            Log.Info("Will be downloading selected certificate files.");
            // An empty setting falls back to a "Downloaded certificates" folder under My
            // Documents. OnOpenDirectory opens the same folder.
            CertificateFilesModel.DownloadedCertificateFilesSaveDir = string.IsNullOrEmpty(Settings.Default.DownloadedCertificatesSaveDir)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Downloaded certificates")
                : Settings.Default.DownloadedCertificatesSaveDir;
            // Materialized now, so later checkbox changes do not alter what gets downloaded.
            var certificatesToDownload = CertificateFilesModel.CertificatesInDevice.Where(file => file.IsChecked).Select(file => file.FullPath).ToList();
            var downloadCertFilesInDeviceInfo = new CertificateFilesExport(CurrentDevice.FmType, CurrentDevice.Imei, CertificateFilesModel.DownloadedCertificateFilesSaveDir);

            try
            {
                Directory.CreateDirectory(CertificateFilesModel.DownloadedCertificateFilesSaveDir);
                Directory.CreateDirectory(downloadCertFilesInDeviceInfo.OutputDirectory);
            }
            catch (Exception ex)
            {
                Log.Error("Can't create directory", ex);
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure($"Can't create directory. {ex}"));
                return;
            }
            
            Messenger.Instance.Send(CommandExecutionNotificationEventArgs.FilesDownloading(DownloadCertificateFilesAsyncCommand));
            var downloadResult = await _commandExecutor.DownloadCertificateFilesFromDevice(certificatesToDownload, downloadCertFilesInDeviceInfo.OutputDirectory, cancellationToken);

            // On success the per-device output folder is zipped and then deleted, so only the zip
            // is kept. On failure, any partly downloaded files stay in the output folder.
            if (downloadResult.IsSuccess)
            {
                FileStore.Instance.CompressFolder(downloadCertFilesInDeviceInfo.ZipPath, null, downloadCertFilesInDeviceInfo.OutputDirectory);
                // Deletion must come after compression, because the zip is built from this folder.
                Directory.Delete(downloadCertFilesInDeviceInfo.OutputDirectory, true);
                Log.Info("Selected certificate files were successfully downloaded");
                Messenger.Instance.Send(MessageNotificationEventArgs.Success("Selected files were successfully downloaded."));
            }
            else
            {
                Log.Error($"Failed to download selected certificate files. {downloadResult.Error}");
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(downloadResult.Error));
            }
        }

        private async Task OnDeleteCertificateFiles(CancellationToken cancellationToken)
        {
            Log.Info("Will be deleting selected certificate files");
            // This query is lazy: it is read when the executor enumerates it, so it uses the
            // checkbox state at that moment.
            var certificatesToDelete = CertificateFilesModel.CertificatesInDevice.Where(file => file.IsChecked).Select(file => file.FullPath);
            Messenger.Instance.Send(CommandExecutionNotificationEventArgs.FilesDeleting(DeleteCertificateFilesAsyncCommand));
            var deleteResult = await _commandExecutor.DeleteFilesFromDevice(certificatesToDelete, cancellationToken);
            
            if (deleteResult.IsSuccess)
            {
                Log.Info("Selected certificate files were successfuly deleted");
                Messenger.Instance.Send(MessageNotificationEventArgs.Success("Selected files were successfully deleted"));
                // Removes exactly the entries still checked, which are the ones sent for deletion
                // unless the checks changed during the await.
                UpdateModelAfterDeletion();
            }
            else
            {
                Log.Error($"Failed to delete selected certificate files. {deleteResult.Error}");
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(deleteResult.Error));
            }
        }

        private void UpdateModelAfterDeletion()
        {
            foreach (var deletedFile in CertificateFilesModel.CertificatesInDevice.Where(file => file.IsChecked).ToList())
            {
                CertificateFilesModel.CertificatesInDevice.Remove(deletedFile);
            }
        }

        private async Task<Result> SimPinOperation(SimPinOperationCode operationCode, string currentPin, string newPin, CancellationToken cancellationToken)
        {
            if (CurrentSimPinModel == null)
            {
                return Result.Fail("Sim is not active");
            }
            ResetCurrentSimPinModelInfo();
            // Stops the background poll before sending the SIM command, so polling and the command
            // never talk to the device at once. A fresh source is created below and the poll
            // restarts after the command. This throws if the page was never initialized, because
            // the source is still null.
            _cancellationTokenSource.Cancel();

            var mainViewModel = ResourceLocator.Find<ViewModelLocator>("ViewModelLocator", false).MainViewModel;
            mainViewModel.IsEnabled = false;
            // The new source is created before the await, so OnChangeCleanup during the operation
            // cancels this source, not the one already cancelled. The poll restarted at the end
            // then observes that cancellation.
            _cancellationTokenSource = new CancellationTokenSource();
            var result = await _commandExecutor.OnSimPinOperationAsyncCommand(operationCode, currentPin, newPin, cancellationToken)
            .OnFailure(() =>
            {
                CurrentSimPinModel.Message = LocalizableStrings.Label_Internal_error();
                CurrentSimPinModel.ShowError = true;
            })
            .OnSuccess(async info => await AfterSimPinOperationAsync(info, cancellationToken));

            ClearCurrentSimPinModelTextBoxes();
            mainViewModel.IsEnabled = true;
            // The poll is deliberately not awaited: it runs until the token is cancelled. It must
            // start only after the main view is re-enabled and the PIN boxes are cleared.
            InfiniteScan(_cancellationTokenSource.Token);
            // A failure from the after-operation step is not passed on; only a failed device call
            // makes this return a failure. So EnterPin still polls for status when the follow-up
            // device info read fails.
            return result.IsFailure ? result : Result.Ok();
        }

        private async Task<Result> AfterSimPinOperationAsync(SimOperationInfo info, CancellationToken cancellationToken)
        {
            CurrentSimPinModel.Message = info.Result;
            if (info.Success)
            {
                // Waits a second before reading device info so the SIM state has time to settle
                // after the command.
                await TaskEx.Delay(1000, cancellationToken);

                var deviceInfoResult = await _commandExecutor.OnGetDeviceInfo(cancellationToken);
                if (deviceInfoResult.IsFailure)
                {
                    return Result.Fail("Failed to get device info.");
                }
                UpdateSimCardsStatus(deviceInfoResult);
                CurrentSimPinModel.ShowSuccess = true;
            }
            else
            {
                CurrentSimPinModel.ShowError = true;
            }
            return Result.Ok();
        }

        private void ResetCurrentSimPinModelInfo()
        {
            CurrentSimPinModel.ShowError = false;
            CurrentSimPinModel.ShowSuccess = false;
            CurrentSimPinModel.Message = null;
        }

        private void ClearCurrentSimPinModelTextBoxes()
        {
            CurrentSimPinModel.EnablePin = string.Empty;
            CurrentSimPinModel.DisablePin = string.Empty;
            CurrentSimPinModel.ChangePin1 = string.Empty;
            CurrentSimPinModel.ChangePin2 = string.Empty;
        }
        #endregion
        public override void OnChangedInit()
        {
            Sim1Model.ShowError = false;
            Sim1Model.ShowSuccess = false;
            Sim1Model.Message = null;

            Sim2Model.ShowError = false;
            Sim2Model.ShowSuccess = false;
            Sim2Model.Message = null;

            // Starts a poll only when none is running, so visiting the page again does not stack
            // loops. The first visit also creates the token source that SimPinOperation relies on.
            if (_cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                InfiniteScan(_cancellationTokenSource.Token);
            }
        }

        public override void OnChangeCleanup()
        {
            // Leaving the page stops the poll, and OnChangedInit restarts it on return. This
            // throws if the page was left before ever being initialized.
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// The background poll runs until the token is cancelled. It refreshes SIM status, keyword
        /// status when supported, and, for MQTT-capable devices, the certificate list every 5
        /// seconds. After a failed read it waits 30 seconds. Cancellation inside a delay ends the
        /// loop through the catch.
        /// </summary>
        private async Task InfiniteScan(CancellationToken cancellationToken)
        {
            Log.Info("Retrieving device info (security tab).");
            while (!cancellationToken.IsCancellationRequested)
            {
                var deviceInfo = await _commandExecutor.OnGetDeviceInfo(cancellationToken);
                if (deviceInfo.IsFailure)
                {
                    Log.Error("Failed to retrieve device info (security tab). Retrying in 30 seconds");
                    try
                    {
                        await TaskEx.Delay(30 * 1000, cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Security error.", ex);
                        return;
                    }
                    continue;
                }
                UpdateSimCardsStatus(deviceInfo);
                // KeywordSupported is overwritten on every successful poll, so the design-time
                // value never survives a live device.
                KeywordModel.KeywordSupported = deviceInfo.Value.KeywordSupported;

                if (KeywordModel.KeywordSupported)
                {
                    await _commandExecutor.GetKeywordStatus(cancellationToken)
                    .OnSuccess(keywordInfo => AssignKeywordInfo(keywordInfo));
                }

                if (CurrentDevice.StatusProtocolFeatures.HasFlag(StatusProtocolFeatures.Mqtt))
                {
                    Log.Info("Trying to list existing certificate files that are in device");
                    var listResult = await _commandExecutor.ListExistingCertificateFiles(cancellationToken);
                    
                    if (listResult.IsFailure)
                    {
                        Log.Error("Failed");
                        // The continuation swallows the cancellation of the delay. So when
                        // cancelled here, the loop goes back to the while condition instead of
                        // throwing, and exits there.
                        await TaskEx.Delay(30 * 1000, cancellationToken)
                            .ContinueWith((task) => Log.Info("Canceled during execution"));
                        continue;
                    }
                    
                    // The collection is replaced only when the path list differs in content or
                    // order. This keeps the user's checkbox choices across polls when the device
                    // list has not changed.
                    if (!AreModelAndResultEqual(listResult.Value.Select(file => file.Path)))
                    {
                        CertificateFilesModel.CertificatesInDevice = PopulateCertFileModel(listResult.Value);
                    }
                }
                try
                {
                    await Task.Delay(5000, cancellationToken);
                }
                catch (Exception ex)
                {
                    Log.Error("Security error.", ex);
                    return;
                }
            }
        }

        private void AssignKeywordInfo(KeywordInfo keywordInfo)
        {
            KeywordModel.IsAuthorized = keywordInfo.IsAuthorized;
            KeywordModel.IsLocked = keywordInfo.IsLocked;
            KeywordModel.IsSecured = keywordInfo.IsSecured;
            KeywordModel.RetryLeft = keywordInfo.RetryLeft;
        }

        /// <summary>
        /// Reads Value without checking success, so callers must pass only successful results. The
        /// retry count and lock flag from the device describe the active SIM only. The other model
        /// is never refreshed, just cleared if it was current before.
        /// </summary>
        private void UpdateSimCardsStatus(Result<DeviceInfo> deviceInfo)
        {
            Sim1Model.SimStatus = (SimStatus)deviceInfo.Value.Sim1Status;
            Sim2Model.SimStatus = (SimStatus)deviceInfo.Value.Sim2Status;

            // The previously current model is cleared first, so after a SIM switch the inactive
            // SIM shows 0 retries and no lock. The active branch below then refills whichever
            // model is now current.
            if (CurrentSimPinModel != null)
            {
                CurrentSimPinModel.Active = false;
                CurrentSimPinModel.RetryLeft = 0;
                CurrentSimPinModel.SimLockEnabled = false;
            }

            // ActiveSim 0 selects SIM1. Any other value selects SIM2.
            if (deviceInfo.Value.ActiveSim == 0)
            {
                Sim1Model.Active = true;
                Sim1Model.RetryLeft = deviceInfo.Value.ActiveSimRetryLeft;
                Sim1Model.SimLockEnabled = deviceInfo.Value.ActiveSimLockEnabled;
                CurrentSimPinModel = Sim1Model;
                Sim2Model.Active = false;
            }
            else
            {
                Sim2Model.Active = true;
                Sim2Model.RetryLeft = deviceInfo.Value.ActiveSimRetryLeft;
                Sim2Model.SimLockEnabled = deviceInfo.Value.ActiveSimLockEnabled;
                CurrentSimPinModel = Sim2Model;
                Sim1Model.Active = false;
            }
        }
        private ObservableCollection<ExistingCertFileInDevice> PopulateCertFileModel(IEnumerable<CertificateInDeviceInfo> existingCertificateFiles)
        {
            var newCertFileCollection = new ObservableCollection<ExistingCertFileInDevice>();
            // The index is a byte, so with more than 255 certificates it wraps back to 0 and
            // indices repeat.
            byte index = 0;
            
            foreach (var file in existingCertificateFiles)
            {
                string fileType = CertificatesUtils.GetSimplifiedNameFromType(file.Type);
                string fileName = Path.GetFileName(file.Path);
                newCertFileCollection.Add(new ExistingCertFileInDevice(index, fileType, fileName, file.Path, file.Type));
                index += 1;
            }

            return newCertFileCollection;
        }

        private bool AreModelAndResultEqual(IEnumerable<string> certFilesInDevice)
        {
            // Having no collection yet counts as different, so the first successful listing always
            // fills the model.
            if (CertificateFilesModel.CertificatesInDevice == null)
            {
                return false;
            }
            return CertificateFilesModel.CertificatesInDevice.Select(file => file.FullPath).SequenceEqual(certFilesInDevice);
        }
    }
}

/*
 * Drives a single notification overlay through one shared NotificationModel. Messenger events and
 * a paste-exception hook reset the model, make it visible and fill in the fields that suit the
 * notification type, while progress events only update counters on whatever notification is
 * already showing. The bound commands read back what the user entered (keyword, PIN, activation
 * code) and pass it to the callbacks the event supplied, then hide the overlay. Because every
 * handler writes the same model, a new notification replaces the previous one. Progress and
 * countdown updates rely on an earlier event having set the matching notification type or command.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using DevExpress.Xpf.Map;
using Jalterex.WPF.Base;
using Jalterex.WPF.Base.Providers;
using UI.Core;
using UI.Core.Communication.Events.CertificateUpload;
using UI.Core.Communication.Events.FileDownload;
using UI.Core.Communication.Events.Notification;
using UI.Core.EventMessenger;
using UI.Core.Events;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Extensions;
using UI.Core.Communication.Events;
using NORBETRA.Configurator.Tooltip.CustomControl;

namespace NORBETRA.Configurator.Notification
{
    public class NotificationViewModel : ViewModel
    {
        /// <summary>
        /// Backing field for the model that every handler and command reads and writes; it is
        /// created in InitializeViewModel before any subscription exists.
        /// </summary>
        private NotificationModel _notificationModel;
        public NotificationModel NotificationModel
        {
            get => _notificationModel;
            set => SetProperty(ref _notificationModel, value);
        }

        public NotificationViewModel()
        {
            InitializeViewModel();
        }

        private void InitializeViewModel()
        {
            // The model has to exist before SubscribeToEvents runs, because every handler
            // dereferences NotificationModel as soon as an event arrives.
            NotificationModel = new NotificationModel();

            LinkCommandsToMethods();
            SubscribeToEvents();
        }

        private void LinkCommandsToMethods()
        {
            // Positive commands all end in the same PositiveCallback but pass different input: the
            // keyword, the PIN, the activation code, an empty string or null. Negative commands
            // call NegativeCallback with no argument.
            OkButtonCommand = new RelayCommand(OnOkButtonCommand);
            KeywordOkCommand = new RelayCommand(OnKeywordOkCommand);
            KeywordCancelCommand = new RelayCommand(OnKeywordCancelCommand);
            PinOkCommand = new RelayCommand(OnPinOkCommand);
            PinCancelCommand = new RelayCommand(OnPinCancelCommand);
            YesCommand = new RelayCommand(OnYesCommand);
            NoCommand = new RelayCommand(OnNoCommand);
            CancelCommand = new RelayCommand(OnCancelCommand);
            UnlockPositiveCommand = new RelayCommand(OnUnlockPositiveCommand);
            UnlockNegativeCommand = new RelayCommand(OnUnlockNegativeCommand);
            CopyToClipBoardCommand = new RelayCommand(OnCopyToClipBoardCommand);
            CancelLogCaptureCommand = new RelayCommand(OnCancelLogCaptureCommand);
            CancelCertificatesUploadingCommand = new RelayCommand(OnCancelCertificatesUploadingCommand);
            CancelFilesDeletingCommand = new RelayCommand(OnCancelFilesDeletingCommand);
            // Receives the map control's web request arguments so that headers can be set on each
            // map web request before it is sent.
            WebRequestCommand = new RelayCommand<MapWebRequestEventArgs>(OnWebRequest);
            CopyRight_RequestNavigate = new RelayCommand<string>(OnRequestNavigate);
            IccidUnlockPositiveCommand = new RelayCommand(OnIccidUnlockPositiveCommand);
            IccidUnlockNegativeCommand = new RelayCommand(OnIccidUnlockNegativeCommand);
        }

        private void OnRequestNavigate(string uri)
        {
            try
            {
                // UseShellExecute hands the link to the shell's default handler; any exception is
                // swallowed, so a link that fails to open leaves the overlay unchanged.
                Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
            }
            catch
            {
                // ignored
            }
        }

        private void OnWebRequest(MapWebRequestEventArgs e)
        {
            //Sets a Referer URI
            e.Referer = "http://www.openstreetmap.org/?";
            //Sets the "User-Agent" request header
            e.UserAgent = string.Format("Jalterex {0} {1}", Assembly.GetEntryAssembly()?.GetName().Name, Assembly.GetEntryAssembly()?.GetName().Version);
        }

        private void SubscribeToEvents()
        {
            // The four notification event types share OnNotification, which tells them apart by
            // their runtime type; the remaining subscriptions only update counters or text on the
            // current notification.
            Messenger.Instance.Subscribe<MessageNotificationEventArgs>(GetType(), OnNotification);
            Messenger.Instance.Subscribe<CallbackNotificationEventArgs>(GetType(), OnNotification);
            Messenger.Instance.Subscribe<CommandExecutionNotificationEventArgs>(GetType(), OnNotification);
            Messenger.Instance.Subscribe<HideNotificationEventArgs>(GetType(), OnNotification);
            Messenger.Instance.Subscribe<CaptureLogEventArgs>(GetType(), OnCaptureLogOrAccEvent);
            Messenger.Instance.Subscribe<CaptureChunkEventArgs>(GetType(), OnDumpCaptureChunk);
            Messenger.Instance.Subscribe<DownloadFileEventArgs>(GetType(), OnDumpCaptureFile);
            Messenger.Instance.Subscribe<CertificateUploadingChunkEventArgs>(GetType(), OnCertificatesUploadingCaptureChunk);
            Messenger.Instance.Subscribe<CertificateUploadingFileEventArgs>(GetType(), OnCertificatesUploadingCaptureFile);
            Messenger.Instance.Subscribe<DeleteFileEventArgs>(GetType(), OnDeleteFile);
            Messenger.Instance.Subscribe<ToolTipEventArgs>(GetType(), OnToolTipHelp);

            // Paste errors bypass the messenger: the provider's event calls OnPasteException
            // directly, and the exception text is shown as a Failure notification.
            PasteExceptionProvider.OnPasteException += OnPasteException;
        }

        private void OnPasteException(string exception)
        {
            // Reset runs before the new fields are written, so it cannot wipe them.
            NotificationModel.Reset();
            NotificationModel.Visible = true;
            NotificationModel.NotificationType = NotificationType.Failure;
            NotificationModel.ErrorMessage = exception;
        }

        private void OnNotification(NotificationEventArgs args)
        {
            // The type is stored before dispatch because each ShowMessage overload switches on it,
            // and GenerateCapturingText later reads it back from the model to word the countdown.
            NotificationModel.Reset();
            NotificationModel.Visible = true;
            NotificationModel.NotificationType = args.NotificationType;

            // Each matching type returns after its overload runs. A HideNotificationEventArgs
            // falls through to the last check, so its net effect is Reset followed by Visible
            // being false.
            if (args is MessageNotificationEventArgs messageEvent)
            {
                ShowMessage(messageEvent);
                return;
            }

            if (args is CallbackNotificationEventArgs callbackEvent)
            {
                ShowMessage(callbackEvent);
                return;
            }

            if (args is CommandExecutionNotificationEventArgs notificationEvent)
            {
                ShowMessage(notificationEvent);
                return;
            }

            if (args is HideNotificationEventArgs)
                NotificationModel.Visible = false;
        }

        private void ShowMessage(CommandExecutionNotificationEventArgs args)
        {
            // Only LogCapture and FilesUploading store the Command that the cancel commands run.
            // For any other type, this overload writes nothing beyond what OnNotification already
            // set.
            switch (args.NotificationType)
            {
                case NotificationType.LogCapture:
                case NotificationType.FilesUploading:
                    NotificationModel.Command = args.Command;
                    break;
            }
        }

        private void ShowMessage(CallbackNotificationEventArgs args)
        {
            switch (args.NotificationType)
            {
                // Failure puts the text into ErrorMessage and sets no Header. Every listed case
                // stores both callbacks, but only SaveConfiguration stores CancelCallback, which
                // CancelCommand needs before it does anything.
                case NotificationType.Failure:
                    NotificationModel.ErrorMessage = args.Message;
                    NotificationModel.PositiveCallback = args.PositiveCallback;
                    NotificationModel.NegativeCallback = args.NegativeCallback;
                    break;
                case NotificationType.YesNo:
                case NotificationType.KeywordInput:
                case NotificationType.Unlock:
                case NotificationType.Disconnect:
                case NotificationType.PinInput:
                case NotificationType.IccidActivationCodeInput:
                    NotificationModel.Header = args.Header;
                    NotificationModel.CustomMessage = args.Message;
                    NotificationModel.Details = args.Details;
                    NotificationModel.PositiveCallback = args.PositiveCallback;
                    NotificationModel.NegativeCallback = args.NegativeCallback;
                    break;
                case NotificationType.SaveConfiguration:
                    NotificationModel.Header = args.Header;
                    NotificationModel.CustomMessage = args.Message;
                    NotificationModel.PositiveCallback = args.PositiveCallback;
                    NotificationModel.NegativeCallback = args.NegativeCallback;
                    NotificationModel.CancelCallback = args.CancelCallBack;
                    break;
            }
        }

        private void ShowMessage(MessageNotificationEventArgs args)
        {
            switch (args.NotificationType)
            {
                case NotificationType.Success:
                    NotificationModel.SuccessMessage = args.Message;
                    break;
                case NotificationType.Info:
                    NotificationModel.InfoMessage = args.Message;
                    break;
                case NotificationType.Failure:
                    NotificationModel.ErrorMessage = args.Message;
                    break;
                // The message text is parsed by GeoPoint.Parse into a pushpin drawn with the
                // DrivePushpinMarker template. It is appended to MapItems, and
                // CopyToClipBoardCommand copies the location of the first item.
                case NotificationType.Coordinates:
                    MapPushpin pushpin = new MapPushpin();
                    GeoPoint geoPoint = GeoPoint.Parse(args.Message);
                    pushpin.Location = geoPoint;
                    pushpin.MarkerTemplate = ResourceLocator.Find<DataTemplate>("DrivePushpinMarker", false);
                    NotificationModel.MapItems.Add(pushpin);
                    break;
                case NotificationType.Processing:
                    NotificationModel.ProcessingMessage = args.Message;
                    break;
            }
        }

        private void OnDumpCaptureChunk(CaptureChunkEventArgs args)
        {
            args.IfNotNull(x =>
            {
                NotificationModel.DumpCaptureChunkCurrent = x.CurrentChunk;
                NotificationModel.DumpCaptureChunkTotal = x.TotalChunks;
                // Multiplying by 100d first keeps the division in floating point; chunk 3 of 8
                // gives 300 / 8 = 37.5, and the int cast truncates that to 37.
                NotificationModel.DumpCaptureChunkPercentage = (int)((x.CurrentChunk * 100d) / x.TotalChunks);
            });
        }

        private void OnDumpCaptureFile(DownloadFileEventArgs args)
        {
            args.IfNotNull(x =>
            {
                // The chunk percentage drops back to 0 whenever a new file starts, so the chunk
                // bar restarts for each file; file 2 of 5 gives 200 / 5 = 40.
                NotificationModel.DumpCaptureChunkPercentage = 0;
                NotificationModel.DumpCaptureFileCurrent = x.CurrentFile;
                NotificationModel.DumpCaptureFileTotal = x.TotalFiles;
                NotificationModel.DumpCaptureFilePercentage = (int)((x.CurrentFile * 100d) / x.TotalFiles);
            });
        }

        private void OnCaptureLogOrAccEvent(CaptureLogEventArgs args)
        {
            // A negative TimeLeft is ignored, which leaves the previous countdown text in place.
            if (args.TimeLeft < 0)
                return;

            string capturingText = GenerateCapturingText();

            // TimeLeft is read as seconds; 3725 becomes 01:02:05 under the hh:mm:ss format, and
            // the result is written into SuccessMessage.
            TimeSpan time = TimeSpan.FromSeconds(args.TimeLeft);
            string timeLeftFormatted = time.ToString(@"hh\:mm\:ss");

            NotificationModel.SuccessMessage = $"Time until {capturingText} is finished: {timeLeftFormatted}";
        }

        private string GenerateCapturingText()
        {
            string capturingText = string.Empty;

            // The wording depends on the type stored by the notification that started the capture;
            // for any type other than LogCapture or AccCapture the text stays empty.
            switch (NotificationModel.NotificationType)
            {
                case NotificationType.LogCapture:
                    capturingText = "log capturing";
                    break;

                case NotificationType.AccCapture:
                    capturingText = "accelerometer data reading";
                    break;
            }

            return capturingText;
        }

        private void OnCertificatesUploadingCaptureChunk(CertificateUploadingChunkEventArgs args)
        {
            args.IfNotNull(x =>
            {
                NotificationModel.CertificateUploadingCurrentChunk = x.CurrentChunk;
                NotificationModel.CertificateUploadingTotalChunks = x.TotalChunks;
                // Same percentage formula as the dump progress; unlike OnDumpCaptureFile, the file
                // handler below does not reset the chunk percentage.
                NotificationModel.CertificateUploadingCurrentChunkPercentage = (int)((x.CurrentChunk * 100d) / x.TotalChunks);
            });
        }

        private void OnCertificatesUploadingCaptureFile(CertificateUploadingFileEventArgs args)
        {
            args.IfNotNull(x =>
            {
                NotificationModel.CertificateUploadingCurrentFile = x.CurrentFile;
                NotificationModel.CertificateUploadingTotalFiles = x.TotalFiles;
                // File 1 of 4 gives 100 / 4 = 25, truncated to an int.
                NotificationModel.CertificateUploadingCurrentFilePercentage = (int)((x.CurrentFile * 100d) / x.TotalFiles);
            });
        }

        /// <summary>F1 on an open tooltip shows its help as an information message.</summary>
        private void OnToolTipHelp(ToolTipEventArgs args)
        {
            NotificationModel.Reset();
            NotificationModel.Visible = true;
            NotificationModel.NotificationType = NotificationType.Info;
            // Header and body come from the HelpObject carried by the event.
            NotificationModel.Header = args.HelpObject.Header;
            NotificationModel.InfoMessage = args.HelpObject.Body;
        }

        private void OnDeleteFile(DeleteFileEventArgs args)
        {
            args.IfNotNull(x =>
            {
                // Only the path is updated; visibility and type must already have been set by an
                // earlier notification event.
                NotificationModel.CurrentlyDeletingFilePath = args.CurrentFilePath;
            });
        }

        /// <summary>
        /// Initializes the internal values of the view model when this view model is being changed
        /// </summary>
        public override void OnChangedInit()
        {
            NotificationModel.Reset();
        }

        private void OnCancelLogCaptureCommand()
        {
            // Each cancel command acts only when a Command was stored by a LogCapture or
            // FilesUploading notification; otherwise the click does nothing and the overlay stays
            // open.
            if (NotificationModel.Command != null)
            {
                NotificationModel.Command.CancelCommand.Execute(null);
                NotificationModel.Visible = false;
            }
        }

        private void OnCancelCertificatesUploadingCommand()
        {
            if (NotificationModel.Command != null)
            {
                NotificationModel.Command.CancelCommand.Execute(null);
                NotificationModel.Visible = false;
            }
        }

        private void OnCancelFilesDeletingCommand()
        {
            if (NotificationModel.Command != null)
            {
                NotificationModel.Command.CancelCommand.Execute(null);
                NotificationModel.Visible = false;
            }
        }

        private void OnUnlockNegativeCommand()
        {
            // Like the other callback commands, the overlay hides only when the callback exists;
            // without one, the click leaves it showing.
            if (NotificationModel.NegativeCallback != null)
            {
                NotificationModel.NegativeCallback.Invoke();
                NotificationModel.Visible = false;
            }
        }

        private void OnUnlockPositiveCommand()
        {
            if (NotificationModel.PositiveCallback != null)
            {
                // Unlock sends the same Keyword field as KeywordOkCommand.
                NotificationModel.PositiveCallback.Invoke(NotificationModel.Keyword);
                NotificationModel.Visible = false;
            }
        }

        private void OnIccidUnlockPositiveCommand()
        {
            if (NotificationModel.PositiveCallback != null)
            {
                // Passes the activation code entered for an IccidActivationCodeInput notification.
                NotificationModel.PositiveCallback.Invoke(NotificationModel.IccIdActivationCode);
                NotificationModel.Visible = false;
            }
        }

        private void OnIccidUnlockNegativeCommand()
        {
            if (NotificationModel.NegativeCallback != null)
            {
                NotificationModel.NegativeCallback.Invoke();
                NotificationModel.Visible = false;
            }
        }

        private void OnNoCommand()
        {
            if (NotificationModel.NegativeCallback != null)
            {
                NotificationModel.NegativeCallback.Invoke();
                NotificationModel.Visible = false;
            }
        }

        private void OnYesCommand()
        {
            if (NotificationModel.PositiveCallback != null)
            {
                // Yes has no input of its own, so the positive callback receives an empty string.
                NotificationModel.PositiveCallback.Invoke(string.Empty);
                NotificationModel.Visible = false;
            }
        }

        private void OnCancelCommand()
        {
            // CancelCallback is set only for SaveConfiguration notifications, so this command is
            // inert for every other type.
            if (NotificationModel.CancelCallback != null)
            {
                NotificationModel.CancelCallback.Invoke();
                NotificationModel.Visible = false;
            }
        }

        private void OnKeywordCancelCommand()
        {
            if (NotificationModel.NegativeCallback != null)
            {
                NotificationModel.NegativeCallback.Invoke();
                NotificationModel.Visible = false;
            }
        }

        private void OnPinOkCommand()
        {
            if (NotificationModel.PositiveCallback != null)
            {
                // Passes the PIN entered for a PinInput notification.
                NotificationModel.PositiveCallback.Invoke(NotificationModel.Pin);
                NotificationModel.Visible = false;
            }
        }

        private void OnPinCancelCommand()
        {
            if (NotificationModel.NegativeCallback != null)
            {
                NotificationModel.NegativeCallback.Invoke();
                NotificationModel.Visible = false;
            }
        }

        private void OnKeywordOkCommand()
        {
            if (NotificationModel.PositiveCallback != null)
            {
                NotificationModel.PositiveCallback.Invoke(NotificationModel.Keyword);

                NotificationModel.Visible = false;
            }
        }

        private void OnCopyToClipBoardCommand()
        {
            // Copies the first pushpin's location text, and does so only when at least one pushpin
            // exists.
            if (NotificationModel.MapItems.Count > 0)
                Clipboard.SetDataObject(NotificationModel.MapItems[0].Location.ToString());
        }

        private void OnOkButtonCommand()
        {
            // OK differs from the other commands: it hides before invoking, hides even when no
            // callback is set, and passes null as the argument.
            NotificationModel.Visible = false;
            NotificationModel.PositiveCallback?.Invoke(null);
        }

        public RelayCommand OkButtonCommand { get; set; }

        public RelayCommand KeywordOkCommand { get; set; }

        public RelayCommand KeywordCancelCommand { get; set; }

        public RelayCommand PinOkCommand { get; set; }

        public RelayCommand PinCancelCommand { get; set; }

        public RelayCommand YesCommand { get; set; }

        public RelayCommand NoCommand { get; set; }

        public RelayCommand CancelCommand { get; set; }

        public RelayCommand UnlockPositiveCommand { get; set; }

        public RelayCommand UnlockNegativeCommand { get; set; }

        public RelayCommand CopyToClipBoardCommand { get; set; }

        /// <summary>
        /// Unlike the other commands, this one has a private setter, so only this class can replace
        /// it.
        /// </summary>
        public RelayCommand CancelLogCaptureCommand { get; private set; }

        public RelayCommand CancelCertificatesUploadingCommand { get; set; }

        public RelayCommand CancelFilesDeletingCommand { get; set; }

        public RelayCommand<MapWebRequestEventArgs> WebRequestCommand { get; set; }

        public RelayCommand<string> CopyRight_RequestNavigate { get; set; }
        public RelayCommand IccidUnlockPositiveCommand { get; set; }
        public RelayCommand IccidUnlockNegativeCommand { get; set; }
    }
}

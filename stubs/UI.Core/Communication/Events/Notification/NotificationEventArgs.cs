// Stand-in for UI.Core's notification messages: what the program sends through the messenger for the notification overlay to show.
using System;
using Jalterex.WPF.Base;
using Jalterex.Wpf.Localization;
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.Events.Notification
{
    public abstract class NotificationEventArgs : EventArgs
    {
        protected NotificationEventArgs(NotificationType notificationType)
        {
            NotificationType = notificationType;
        }

        public NotificationType NotificationType { get; }
    }

    /// <summary>A plain text notice.</summary>
    public class MessageNotificationEventArgs : NotificationEventArgs
    {
        public MessageNotificationEventArgs(NotificationType notificationType, string message) : base(notificationType)
        {
            Message = message;
        }

        public string Message { get; }

        public static MessageNotificationEventArgs Success(string message) => new MessageNotificationEventArgs(NotificationType.Success, message);
        public static MessageNotificationEventArgs Info(string message) => new MessageNotificationEventArgs(NotificationType.Info, message);
        public static MessageNotificationEventArgs Processing(string message) => new MessageNotificationEventArgs(NotificationType.Processing, message);
        public static MessageNotificationEventArgs Failure(string message) => new MessageNotificationEventArgs(NotificationType.Failure, message);

        /// <summary>A failure whose text is the translation of "notification.{key}", falling back to the default text; details follow after a colon.</summary>
        public static MessageNotificationEventArgs Failure(string key, string defaultText, string details = null)
        {
            string text = LanguageDictionary.Current.Translate("notification." + key, null, defaultText);
            return Failure(string.IsNullOrEmpty(details) ? text : text + ": " + details);
        }
    }

    /// <summary>A prompt: the overlay calls PositiveCallback with the entered text, NegativeCallback or CancelCallBack.</summary>
    public class CallbackNotificationEventArgs : NotificationEventArgs
    {
        public CallbackNotificationEventArgs(NotificationType notificationType, string message, string header, string details,
            Action<string> positiveCallback, Action negativeCallback, Action cancelCallBack = null) : base(notificationType)
        {
            Message = message;
            Header = header;
            Details = details;
            PositiveCallback = positiveCallback;
            NegativeCallback = negativeCallback;
            CancelCallBack = cancelCallBack;
        }

        public string Message { get; }
        public string Header { get; }
        public string Details { get; }
        public Action<string> PositiveCallback { get; }
        public Action NegativeCallback { get; }
        public Action CancelCallBack { get; }

        public static CallbackNotificationEventArgs YesNo(string message, string header, string details, Action<string> commandExecute, Action commandReject)
            => new CallbackNotificationEventArgs(NotificationType.YesNo, message, header, details, commandExecute, commandReject);

        public static CallbackNotificationEventArgs SaveConfiguration(string message, string header, Action<string> yes, Action no, Action cancel)
            => new CallbackNotificationEventArgs(NotificationType.SaveConfiguration, message, header, null, yes, no, cancel);

        public static CallbackNotificationEventArgs Keyword(string retriesLeft, Action<string> keywordEntered, Action cancel)
            => new CallbackNotificationEventArgs(NotificationType.KeywordInput, retriesLeft, null, null, keywordEntered, cancel);

        public static CallbackNotificationEventArgs Unlock(string unlockCode, Action<string> codeEntered, Action cancel)
            => new CallbackNotificationEventArgs(NotificationType.Unlock, unlockCode, null, null, codeEntered, cancel);

        public static CallbackNotificationEventArgs Pin(string deviceName, Action<string> pinEntered, Action cancel)
            => new CallbackNotificationEventArgs(NotificationType.PinInput, deviceName, null, null, pinEntered, cancel);

        public static CallbackNotificationEventArgs Disconnect(string message, Action<string> reconnect, Action goOffline)
            => new CallbackNotificationEventArgs(NotificationType.Disconnect, message, null, null, reconnect, goOffline);

        public static CallbackNotificationEventArgs IccidActivationCode(string message, Action<string> codeEntered, Action cancel)
            => new CallbackNotificationEventArgs(NotificationType.IccidActivationCodeInput, message, null, null, codeEntered, cancel);
    }

    /// <summary>A long-running command's progress notice; the overlay can cancel the command.</summary>
    public class CommandExecutionNotificationEventArgs : NotificationEventArgs
    {
        public CommandExecutionNotificationEventArgs(NotificationType notificationType, AsyncCommand command) : base(notificationType)
        {
            Command = command;
        }

        public AsyncCommand Command { get; }

        public static CommandExecutionNotificationEventArgs LogCapture(AsyncCommand command) => new CommandExecutionNotificationEventArgs(NotificationType.LogCapture, command);
        public static CommandExecutionNotificationEventArgs DumpCapture(AsyncCommand command) => new CommandExecutionNotificationEventArgs(NotificationType.DumpCapture, command);
        public static CommandExecutionNotificationEventArgs AccCapture(AsyncCommand command) => new CommandExecutionNotificationEventArgs(NotificationType.AccCapture, command);
        public static CommandExecutionNotificationEventArgs FilesUploading(AsyncCommand command) => new CommandExecutionNotificationEventArgs(NotificationType.FilesUploading, command);
        public static CommandExecutionNotificationEventArgs FilesDownloading(AsyncCommand command) => new CommandExecutionNotificationEventArgs(NotificationType.FilesDownloading, command);
        public static CommandExecutionNotificationEventArgs FilesDeleting(AsyncCommand command) => new CommandExecutionNotificationEventArgs(NotificationType.FilesDeleting, command);
    }

    public class HideNotificationEventArgs : NotificationEventArgs
    {
        public HideNotificationEventArgs() : base(NotificationType.Hide)
        {
        }
    }
}

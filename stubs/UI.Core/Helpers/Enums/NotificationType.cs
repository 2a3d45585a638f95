// Stand-in for UI.Core's notification kinds, as the notification overlay switches on them.
namespace UI.Core.Helpers.Enums
{
    public enum NotificationType
    {
        Hide,
        Success,
        Info,
        Failure,
        Processing,
        Coordinates,
        YesNo,
        SaveConfiguration,
        KeywordInput,
        Unlock,
        Disconnect,
        PinInput,
        IccidActivationCodeInput,
        LogCapture,
        DumpCapture,
        AccCapture,
        FilesUploading,
        FilesDownloading,
        FilesDeleting
    }
}

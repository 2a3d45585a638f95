/*
 * Runs two ICCID binding steps against the device through the CommandExecutor from
 * ResourceLocator, each returning a Result. GetStatus polls the bind status, retrying a failed
 * command every 30 seconds until it gets a parsed value, meets a parse failure or is cancelled.
 * AskToUnlock sends a notification asking the user for an activation code and awaits a
 * TaskCompletionSource that the notification's two callbacks complete. With a code it shows a
 * processing notification, sends the unlock command, parses the reply, and hides the notification
 * only on success. User-facing failure texts are translated through LanguageDictionary with
 * English fallbacks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Jalterex.Functional;
using Jalterex.Wpf.Localization;
using UI.Core;
using UI.Core.Communication.Events.Notification;
using UI.Core.EventMessenger;
using UI.Core.Helpers.Enums;

namespace NORBETRA.Configurator.Utils
{
    public class IccidBindingHelper
    {
        /// <summary>
        /// The logger is named after the declaring class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static async Task<Result<IccidBindStatus>> GetStatus(CancellationToken cancellationToken)
        {
            var commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor", false);
            // The loop ends only through a return or cancellation; a token already cancelled skips
            // the loop and returns the cancelled failure without calling the device.
            while (!cancellationToken.IsCancellationRequested)
            {
                var result = await commandExecutor.GetIccidBindStatus(cancellationToken);
                if(result.IsFailure)
                {
                    Log.Error($"Failed to retrieve ICCID bind status. Retrying in 30 seconds");
                    try
                    {
                        // Cancellation during this wait throws, and the catch returns a failure
                        // with the exception message appended, so it reads differently from
                        // cancellation seen at the loop check.
                        await Task.Delay(30000, cancellationToken);
                    }
                    catch (Exception ex)
                    { 
                        Log.Error("Failed to retrieve ICCID bind status.", ex);

                        var errorTranslationMessage = LanguageDictionary.Current.Translate("messages.failed_to_retrieve_iccid_bind_status", null, "Failed to retrieve ICCID bind status.");

                        return Result.Fail<IccidBindStatus>($"{errorTranslationMessage} {ex.Message}");
                    }
                    continue;
                }
                // Unlike a failed command, a parse failure is returned at once without retrying.
                var getValueResult = UI.Core.Communication.Responses.AdvancedResponses.Parsers.IccidBindStatusResponseParser.GetValue(result.Value);
                
                if (getValueResult.IsFailure)
                {
                    Log.Error($"Failed to parse ICCID bind status: {getValueResult.Error}");
                    return Result.Fail<IccidBindStatus>(getValueResult.Error);
                }

                return Result.Ok(getValueResult.Value);
            }
            Log.Error($"Failed to get ICCID bind status. A task was canceled.");

            var canceledTranslationMessage = LanguageDictionary.Current.Translate("messages.failed_to_retrieve_iccid_bind_status_task_canceled", null, "Failed to get ICCID bind status. A task was canceled");

            return Result.Fail<IccidBindStatus>(canceledTranslationMessage);
        }

        public static async Task<Result<bool>> AskToUnlock(CancellationToken cancellationToken)
        {
            var commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor", false);
            
            // Bridges the two callbacks to await: the code callback completes it with Ok and the
            // cancel callback with Fail.
            var activationCodeRequestTaskCompletionSource = new TaskCompletionSource<Result<string>>();

            var inputText = LanguageDictionary.Current.Translate("messages.enter_iccid_activation_code", null, "ICCID binding status is locked. Enter activation code to unlock device");

            Messenger.Instance.Send(CallbackNotificationEventArgs.IccidActivationCode(
                inputText, activationCode =>
                {
                    activationCodeRequestTaskCompletionSource.SetResult(Result.Ok(activationCode));
                },
                () =>
                {
                    var cancellationTranslationMessage = LanguageDictionary.Current.Translate("messages.iccid_binding_canceled", null, "IICCID binding canceled");

                    activationCodeRequestTaskCompletionSource.SetResult(Result.Fail<string>(cancellationTranslationMessage));
                }));

            // This wait does not observe cancellationToken; it ends only when one of the callbacks
            // runs.
            var result = await activationCodeRequestTaskCompletionSource.Task;

            if (result.IsFailure)
            {
                Log.Error("User pressed canceled");
                // A user cancel is Ok(false), not a failure, so callers can tell a declined unlock
                // from an error (Fail) and a success (true).
                return Result.Ok(false);
            }

            // Only the success path below sends HideNotificationEventArgs; the failure returns
            // after this point do not hide it here.
            Messenger.Instance.Send(MessageNotificationEventArgs.Processing(LanguageDictionary.Current.Translate("messages.iccid_unlocking_in_progress", null, "Unlocking...")));

            var unlockResult = await commandExecutor.UnlockIccid(result.Value, cancellationToken);

            if (unlockResult.IsFailure)
            {
                Log.Error(unlockResult.Error);
                return Result.Fail<bool>(unlockResult.Error);
            }

            var getValueResult = UI.Core.Communication.Responses.AdvancedResponses.Parsers.IccidUnlockResponseParser.GetValue(unlockResult.Value);



            if (getValueResult.IsFailure)
            {
                Log.Error(getValueResult.Error);
                return Result.Fail<bool>(getValueResult.Error);
            }

            // Only Failed counts as failure; any other parsed return code falls through to
            // success.
            if(getValueResult.Value == IccidUnlockReturnCode.Failed)
            {
                Log.Error("Failed to unlock a device. A device responded to unlock command with status failed");
                var deviceRespondedTranslationMessage = LanguageDictionary.Current.Translate("messages.device_responded_to_iccid_unlock_command_with_failed", null, "Failed to unlock a device. A device responded to an unlock command with status failed");

                return Result.Fail<bool>(deviceRespondedTranslationMessage);
            }

            Messenger.Instance.Send(new HideNotificationEventArgs());
            return Result.Ok(true);
        }
    }
}

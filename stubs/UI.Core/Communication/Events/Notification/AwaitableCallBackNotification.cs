// Stand-in for UI.Core's awaitable prompt: sends a callback notice and completes when the overlay answers it.
using System.Threading.Tasks;
using Jalterex.Functional;
using UI.Core.EventMessenger;
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.Events.Notification
{
    public interface IAwaitableCallBackNotification
    {
        /// <summary>Ok when the user answers positively, Fail when negatively.</summary>
        Task<Result> Start(NotificationType notificationType, string message, string header, string details = null);
    }

    public class AwaitableCallBackNotification : IAwaitableCallBackNotification
    {
        public Task<Result> Start(NotificationType notificationType, string message, string header, string details = null)
        {
            var answer = new TaskCompletionSource<Result>();
            Messenger.Instance.Send(new CallbackNotificationEventArgs(notificationType, message, header, details,
                s => answer.TrySetResult(Result.Ok()),
                () => answer.TrySetResult(Result.Fail("Declined by user")),
                () => answer.TrySetResult(Result.Fail("Cancelled by user"))));
            return answer.Task;
        }
    }
}

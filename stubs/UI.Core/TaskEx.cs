// Stand-in for the delay helper the view models call as UI.Core's TaskEx (every caller imports UI.Core): a Task.Delay.
using System.Threading;
using System.Threading.Tasks;

namespace UI.Core
{
    public static class TaskEx
    {
        public static Task Delay(int millisecondsDelay, CancellationToken cancellationToken = default) => Task.Delay(millisecondsDelay, cancellationToken);

        public static Task Delay(System.TimeSpan delay, CancellationToken cancellationToken = default) => Task.Delay(delay, cancellationToken);
    }
}

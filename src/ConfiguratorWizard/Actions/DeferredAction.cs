using System;
using System.Threading;

namespace NORBETRA.Configurator.ConfiguratorWizard.Actions
{
    /// <summary>
    /// Runs an action once, after the delay of the last <see cref="Defer"/> call has passed, on the
    /// thread (synchronization context) that created it.
    /// </summary>
    public sealed class DeferredAction
    {
        private readonly Action _action;
        private readonly SynchronizationContext _context;
        private readonly Timer _timer;

        private DeferredAction(Action action)
        {
            _action = action;
            _context = SynchronizationContext.Current;
            _timer = new Timer(_ => Run());
        }

        public static DeferredAction Create(Action action)
        {
            return new DeferredAction(action);
        }

        /// <summary>Starts the delay again; the action runs when it passes with no further call.</summary>
        public void Defer(TimeSpan delay)
        {
            _timer.Change(delay, Timeout.InfiniteTimeSpan);
        }

        private void Run()
        {
            if (_context != null)
                _context.Post(_ => _action(), null);
            else
                _action();
        }
    }
}

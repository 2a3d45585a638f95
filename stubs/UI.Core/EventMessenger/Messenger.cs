// Stand-in for UI.Core's messenger: type-keyed publish/subscribe, delivered synchronously on the thread captured at Initialize.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UI.Core.EventMessenger
{
    /// <summary>
    /// A menu rebuild calls <see cref="UnRegisterAll"/> before it builds the pages and
    /// <see cref="UnRegisterUnbinded"/> after. Subscriptions made between the two belong to the
    /// generated pages; UnRegisterAll drops only those, so the long-lived view models (wizard,
    /// notification overlay, presets, locator) that subscribe once in their constructors keep
    /// receiving messages across rebuilds.
    /// </summary>
    public sealed class Messenger
    {
        private sealed class Subscription
        {
            public object Subscriber;
            public Type MessageType;
            public Action<object> Handler;
            public bool Page;
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();
        private SynchronizationContext _context;
        private bool _rebuilding;

        public static Messenger Instance { get; } = new Messenger();

        /// <summary>
        /// From now on messages are delivered on the calling thread's synchronization context (the
        /// UI thread, when the application calls this with its Dispatcher); before, and without
        /// one, on the sending thread.
        /// </summary>
        public static void Initialize(object dispatcher)
        {
            Instance._context = SynchronizationContext.Current;
        }

        public void Subscribe<T>(object subscriber, Action<T> handler)
        {
            lock (_subscriptions)
                _subscriptions.Add(new Subscription { Subscriber = subscriber, MessageType = typeof(T), Handler = m => handler((T)m), Page = _rebuilding });
        }

        public void UnSubscribe<T>(object subscriber)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => Equals(s.Subscriber, subscriber) && s.MessageType == typeof(T));
        }

        /// <summary>Drops the subscriptions of the pages built by the last rebuild and starts a new one.</summary>
        public void UnRegisterAll()
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Page);
                _rebuilding = true;
            }
        }

        /// <summary>Ends the rebuild: later subscriptions are not bound to the generated pages.</summary>
        public void UnRegisterUnbinded()
        {
            lock (_subscriptions)
                _rebuilding = false;
        }

        /// <summary>Hands the message to every subscription of its type (or a base type), synchronously.</summary>
        public void Send<T>(T message)
        {
            List<Subscription> targets;
            lock (_subscriptions)
                targets = _subscriptions.Where(s => s.MessageType.IsInstanceOfType(message)).ToList();
            OnUiThread(() =>
            {
                foreach (Subscription subscription in targets)
                    subscription.Handler(message);
            });
        }

        /// <summary>Runs the action synchronously on the thread captured at Initialize; before Initialize, or on that thread, at once.</summary>
        internal void OnUiThread(Action action)
        {
            if (_context != null && SynchronizationContext.Current != _context)
                _context.Send(_ => action(), null);
            else
                action();
        }
    }
}

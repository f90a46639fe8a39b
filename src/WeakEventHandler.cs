using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Eltador
{
    /// <summary>
    /// Builds event handlers that will not cause the containing object to persist due to the strong reference of a non-weak subscription. An event, lifetime object, and unsubscribe action can be provided to
    /// establish how the subscriptions are tracked.
    /// </summary>
    /// <remarks>
    /// <para>
    /// When constructed from a <see cref="IWeakSubscriptionLifetime"/> object, that object's <see cref="IWeakSubscriptionLifetime.Terminated"/> event is used to stop tracking the subscriptions
    /// prior to garbage collection, and the object is passed as the key in a <see cref="ConditionalWeakTable{TKey,TValue}"/> to hold a reference to the collection of subscriptions.
    /// </para>
    /// <para>
    /// If a non-<see cref="IWeakSubscriptionLifetime"/> object is provided as the lifetime, tracking relies upon that object's garbage collection being tied to when all references,
    /// including a weak reference held only by <see cref="WeakEventHandler"/>, are removed.
    /// </para>
    /// <para>
    /// Note that if this pattern is used with a lifetime object on a non-UI thread, there may be a race condition that causes the lifetime to be collected before its first subscription is added.
    /// This pattern is primarily intended to be used when subscribing to static events, which will be run on the UI thread, or when subscribing from one instance to an event of another instance.
    /// </para>
    /// </remarks>
    public static class WeakEventHandler
    {
        /// <summary>
        /// Keyed weakly by the lifetime object. The collection, and through it the strong
        /// references to the handler and unsubscribe delegates, lives as long as the lifetime is
        /// reachable.
        /// </summary>
        private static readonly ConditionalWeakTable<object, SubscriptionCollection> SubscriptionCollections =
            new ConditionalWeakTable<object, SubscriptionCollection>();

        public static event EventHandler<UnhandledExceptionEventArgs> FinalizerUnsubscribeException;

        public static EventHandler<TArgs> Build<TArgs>(
            EventHandler<TArgs> handler,
            IWeakSubscriptionLifetime lifetime,
            Action<EventHandler<TArgs>> unsubscribe)
            where TArgs : EventArgs
        {
            return Build(handler, (object)lifetime, unsubscribe);
        }

        /// <summary>
        /// The returned delegate is what gets attached to the event. It references the
        /// subscription, which reaches the subscriber only through a weak handle.
        /// </summary>
        public static EventHandler<TArgs> Build<TArgs>(
            EventHandler<TArgs> handler,
            object lifetime,
            Action<EventHandler<TArgs>> unsubscribe)
            where TArgs : EventArgs
        {
            // Several subscriptions made with one lifetime share one collection.
            if (!SubscriptionCollections.TryGetValue(lifetime, out var subscriptions))
            {
                subscriptions = new SubscriptionCollection(lifetime);
                SubscriptionCollections.Add(lifetime, subscriptions);
            }
            
            return subscriptions.Subscribe(handler, unsubscribe);
        }
        
        public static EventHandler Build(
            EventHandler handler,
            IWeakSubscriptionLifetime lifetime,
            Action<EventHandler> unsubscribe)
        {
            return Build(handler, (object)lifetime, unsubscribe);
        }

        public static EventHandler Build(
            EventHandler handler,
            object lifetime,
            Action<EventHandler> unsubscribe)
        {
            // weakHandler is captured before assignment so the unsubscribe callback receives the
            // same EventHandler instance returned to the caller, not the generic wrapper it is
            // passed.
            EventHandler weakHandler = null;
            weakHandler = new EventHandler(Build<EventArgs>(
                handler.Invoke, 
                lifetime,
                h => unsubscribe(weakHandler))
                .Invoke);
            return weakHandler;
        }

        private sealed class SubscriptionCollection
        {
            private readonly IWeakSubscriptionLifetime _subscriptionLifetime;

            private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

            // Holds the delegates in use, so they have a strong reference
            private readonly List<Delegate> _delegates = new List<Delegate>();

            public SubscriptionCollection(object lifetime)
            {
                // Without a Terminated event, cleanup waits for this collection's finalizer after
                // the lifetime is collected.
                _subscriptionLifetime = lifetime as IWeakSubscriptionLifetime;
                if (_subscriptionLifetime != null)
                    _subscriptionLifetime.Terminated += OnLifetimeTerminated;
            }

            public EventHandler<TArgs> Subscribe<TArgs>(
                EventHandler<TArgs> handler, 
                Action<EventHandler<TArgs>> unsubscribe)
                where TArgs : EventArgs
            {
                // The subscription itself holds handler and unsubscribe only weakly; the two adds
                // below are what keep them alive.
                var subscription = new WeakSubscription<TArgs>(handler, unsubscribe);
                _subscriptions.Add(subscription);
                _delegates.Add(handler);
                _delegates.Add(unsubscribe);
                return subscription.Handler;
            }

            /// <summary>
            /// Removing the entry lets a later Build with the same lifetime start a fresh
            /// collection.
            /// </summary>
            private void OnLifetimeTerminated(object sender, EventArgs e)
            {
                SubscriptionCollections.Remove(_subscriptionLifetime);
                Dispose();
            }
            
            ~SubscriptionCollection()
            {
                // With no FinalizerUnsubscribeException handler registered, the AggregateException
                // escapes the finalizer, which ends the process.
                try
                {
                    Dispose(); // This call is redundant when the lifetime object clears the underlying ConditionalWeakTable, but if the subscription
                    // is no longer needed, then its not clear on its own when it will be cleaned up.
                }
                catch (AggregateException ex) when (FinalizerUnsubscribeException is { } unhandledExceptionHandler)
                {
                    // Exceptions from destructors are signaled as an unhandled exception when a handler is registered
                    unhandledExceptionHandler(null, new UnhandledExceptionEventArgs(ex, false));
                }
            }

            private void Dispose()
            {
                // Suppressed first so the finalizer never repeats the unsubscription after an
                // explicit terminate, even if an unsubscribe throws below.
                GC.SuppressFinalize(this);

                if (_subscriptionLifetime != null)
                    _subscriptionLifetime.Terminated -= OnLifetimeTerminated;

                List<Exception> exceptions = null;
                // Every subscription is disposed even when earlier ones throw. Failures are
                // collected and rethrown together after the lists are cleared.
                foreach (var s in _subscriptions)
                {
                    try
                    {
                        s.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ex.Data["Subscription"] = s.ToString();
                        (exceptions ??= new List<Exception>()).Add(ex);
                    }
                }

                _subscriptions.Clear();
                _delegates.Clear();

                if (exceptions != null)
                    throw new AggregateException("One or more unsubscription handlers threw an exception.", exceptions);
            }

            private sealed class WeakSubscription<TArgs> : IDisposable
                where TArgs : EventArgs
            {
                private GCHandle _unsubscribeWeakRef;
                private GCHandle _handlerWeakRef;

                private Action<EventHandler<TArgs>> UnsubscribeAction => _unsubscribeWeakRef.IsAllocated
                    ? (Action<EventHandler<TArgs>>)_unsubscribeWeakRef.Target
                    : null;

                private readonly object _disposeLock = new object();

                public WeakSubscription(EventHandler<TArgs> handler, Action<EventHandler<TArgs>> unsubscribe)
                {
                    _handlerWeakRef = GCHandle.Alloc(handler, GCHandleType.Weak);
                    // Tracks resurrection so the unsubscribe delegate can still be retrieved when
                    // Dispose runs from the finalizer, after short weak handles are already
                    // cleared.
                    _unsubscribeWeakRef = GCHandle.Alloc(unsubscribe, GCHandleType.WeakTrackResurrection);
                }

                [DebuggerNonUserCode]
                public void Handler(object sender, TArgs e)
                {
                    // Passes the event along to the weakly-referenced event handler

                    EventHandler<TArgs> wHandler = null;
                    // Pairs with the lock in Dispose. Reading Target of a freed handle throws, so
                    // the IsAllocated check and the read must not interleave with Free.
                    lock (_disposeLock)
                    {
                        if (_handlerWeakRef.IsAllocated)
                            wHandler = (EventHandler<TArgs>)_handlerWeakRef.Target;
                    }
                    wHandler?.Invoke(sender, e);
                }

                public void Dispose()
                {
                    lock (_disposeLock)
                    {
                        // Allocate local variable to ensure GC has not collected target between _unsubscribeWeakRef.IsAllocated and _unsubscribeWeakRef.Target
                        var unsubscribe = UnsubscribeAction;
                        // Unsubscribe is given Handler as a new delegate over the same method and
                        // target. It compares equal to the one handed out, so removal from the
                        // event matches.
                        _unsubscribeWeakRef.Free();

                        (unsubscribe)?.Invoke(Handler);
                       
                        // After this, Handler finds the handle unallocated and forwards nothing.
                        _handlerWeakRef.Free();
                    }
                }

                public override string ToString() => $"Unsubscribe = {UnsubscribeAction?.ToString() ?? "<Freed unsubscribe method>"}";
            }
        }
    }
}

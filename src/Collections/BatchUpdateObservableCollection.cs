/*
 * Observable collection whose change events can be held back during bulk edits. BatchUpdate opens
 * a scope that raises a suppression counter, and OnCollectionChanged drops events while the
 * counter is above zero. Disposing the last open scope raises a single Reset event, so listeners
 * reload the whole list once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;

namespace Eltador.Collections;

public sealed class BatchUpdateObservableCollection<T> : ObservableCollection<T>
{
    /// <summary>
    /// Number of open batch scopes; nested scopes stack on this counter.
    /// </summary>
    private int _suppressLevel;

    public BatchUpdateObservableCollection()
    {
    }

    public BatchUpdateObservableCollection(IEnumerable<T> collection)
        : base(collection)
    {
    }

    public IDisposable BatchUpdate()
    {
        return new BatchUpdateScope(this);
    }

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        if (_suppressLevel == 0)
            base.OnCollectionChanged(e);
    }

    private sealed class BatchUpdateScope : IDisposable
    {
        private BatchUpdateObservableCollection<T> _owner;

        public BatchUpdateScope(BatchUpdateObservableCollection<T> owner)
        {
            _owner = owner;
            Interlocked.Increment(ref _owner._suppressLevel);
        }

        public void Dispose()
        {
            if (_owner == null)
                return;

            // Example: two nested scopes raise the counter to 2; the inner Dispose brings it to 1
            // with no event, and the outer Dispose brings it to 0 and sends the Reset.
            if (Interlocked.Decrement(ref _owner._suppressLevel) == 0)
            {
                _owner.OnCollectionChanged(
                    new NotifyCollectionChangedEventArgs(
                        NotifyCollectionChangedAction.Reset));
            }

            // Clearing the owner makes a second Dispose return early instead of decrementing the
            // counter again.
            _owner = null;
        }
    }
}

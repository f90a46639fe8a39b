using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Eltador.Collections;

/// <summary>
/// Mirrors a source collection, transforming each item and keeping indices aligned with the source.
/// </summary>
public sealed class TransformingObservableCollection<T, TSource>: ThreadSafeWriteAccessObservableCollection<T>, IDisposable 
{
    // This class does not have control over the lifecycle of the source collection. 
    // In order to allow reclaiming memory and to avoid memory leaks, you need to call Dispose()
    // when you're done with it.
    public static TransformingObservableCollection<T, TSource> FromSource<TSourceCollection>(IDispatcher dispatcher, TSourceCollection source,
        Func<TSource, T> transform, Action<T> cleanup = null)
        where TSourceCollection : INotifyCollectionChanged, IEnumerable<TSource>
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }
        if (transform == null)
        {
            throw new ArgumentNullException(nameof(transform));
        }

        return new TransformingObservableCollection<T, TSource>(dispatcher, source, transform, cleanup);
    }

    private readonly INotifyCollectionChanged _source;
    private readonly Func<TSource, T> _transform;
    private readonly Action<T> _cleanup;

    /// <summary>
    /// Initial items are transformed eagerly, before the subscription, so changes raised in between
    /// are missed.
    /// </summary>
    private TransformingObservableCollection(IDispatcher dispatcher, INotifyCollectionChanged source, Func<TSource, T> transformFunction, Action<T> cleanupAction = null)
        : base(dispatcher, ((IEnumerable)source).Cast<TSource>().Select(transformFunction))
    {
        _source = source;
        _source.CollectionChanged += OnSourceCollectionChanged;

        _transform = transformFunction;
        _cleanup = cleanupAction;
    }

    private T Transform(TSource sourceItem) => _transform(sourceItem);

    private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        void RemoveOldItems(NotifyCollectionChangedEventArgs eventArgs) 
        {
            // Removing repeatedly at the starting index deletes a contiguous block, since later
            // items shift down each time.
            for (int i = 0, n = eventArgs.OldItems.Count; i < n; ++i)
    {
        RemoveAt(eventArgs.OldStartingIndex);
    }
        }

        void AddNewItems(NotifyCollectionChangedEventArgs eventArgs)
{
    for (int i = 0, n = eventArgs.NewItems.Count; i < n; ++i)
{
    Insert(eventArgs.NewStartingIndex + i, Transform((TSource)eventArgs.NewItems[i]));
}
}

switch (e.Action)
{
    case NotifyCollectionChangedAction.Add:
        AddNewItems(e);
        break;

    case NotifyCollectionChangedAction.Move:
        // A multi-item move reuses the already-transformed items instead of transforming them
        // again.
        if (e.OldItems.Count == 1)
        {
            Move(e.OldStartingIndex, e.NewStartingIndex);
        }
        else
        {
            // Items are captured and taken out without cleanup, since they are then reinserted.
            var items = this.Skip(e.OldStartingIndex).Take(e.OldItems.Count).ToList();

            foreach (var _ in items)
            {
                base.RemoveItem(e.OldStartingIndex);
            }

            for (int i = 0; i < items.Count; ++i)
            {
                Insert(e.NewStartingIndex + i, items[i]);
            }
        }
        break;

    case NotifyCollectionChangedAction.Remove:
        RemoveOldItems(e);
        break;

    case NotifyCollectionChangedAction.Replace:
        RemoveOldItems(e);
        AddNewItems(e);
        break;

    // Reset events carry no items, so the mirror is rebuilt from the source.
    case NotifyCollectionChangedAction.Reset:
        Clear();
        foreach (var newSourceItem in (IEnumerable)_source)
        {
            Add(Transform((TSource)newSourceItem));
        }
        break;
}
    }

    /// <summary>
    /// Disposes of this object by removing the connection to the source collection.
    /// Depending on construction parameters, this will also dispose the items, removing all data from memory.
    /// </summary>
    public void Dispose()
    {
        // Unsubscribing lets this instance be collected even though the source lives on.
        _source.CollectionChanged -= OnSourceCollectionChanged;
        // Without cleanup, items are left in place on dispose.
        if (_cleanup != null)
        {
            Clear();
        }
    }

    protected override void ClearItems()
    {
        if (_cleanup != null)
        {
            // Cleanup runs on every item before the underlying list is cleared.
            foreach (var item in Items)
            {
                _cleanup(item);
            }
        }
        base.ClearItems();
    }

    protected override void RemoveItem(int index)
    {
        if (_cleanup != null)
        {
            // The item is taken out before cleanup so observers never see an item that has already
            // been cleaned.
            var itemToRemove = this[index];
            base.RemoveItem(index);
            _cleanup(itemToRemove);
        }
        else
        {
            base.RemoveItem(index);
        }
    }       
}

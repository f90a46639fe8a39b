/*
 * Holds a list of direct children, each either a plain item or a CollectionContainer, and presents
 * them as one flat list in which each container is replaced by the items of its collection.
 * FlatteningEnumerator builds the flat view lazily, and the view stays cached until a change to
 * the children or to a container's collection clears it. Adding, inserting, replacing or removing
 * a plain item raises a matching event at its flat index. Any change that involves a container, or
 * any change inside one, raises Reset. Each container is subscribed to once while it is a child
 * and unsubscribed when it is removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

// ReSharper disable SpecifyACultureInStringConversionExplicitly

namespace Eltador.Data;

/// <summary>
/// Derived from System.Windows.Data.CompositeCollection
/// This type that implements INotifyCollectionChanged.
/// </summary>
public class CompositeCollection : IList, IList<object>, IReadOnlyList<object>, INotifyCollectionChanged
{
    /// <summary>
    /// Direct children in order; containers sit here without being expanded.
    /// </summary>
    private readonly List<object> _internalList = new();
    /// <summary>
    /// One subscription lifetime per child container. A key here means the container is being
    /// listened to, and this is what stops the same container from being added twice.
    /// </summary>
    private readonly Dictionary<CollectionContainer, WeakSubscriptionLifetime> _containerLifetimes = new();

    private class FlatteningEnumerator : IEnumerator, IEnumerator<object>
    {
        readonly CompositeCollection _collection;
        int _index;
        // ReSharper disable once InconsistentNaming
        object? _current;
        IEnumerator? _containerEnumerator;
        bool _done;

        public FlatteningEnumerator(CompositeCollection collection)
        {
            _collection = collection;
            Reset();
        }

        /// <summary>
        /// Walks the direct children and drains the current container's enumerator before moving
        /// on. A container whose Collection is null or empty yields nothing, so the loop goes to
        /// the next child without returning.
        /// </summary>
        public bool MoveNext()
        {
            var retVal = true;

            while (true)
            {
                if (_containerEnumerator != null)
                {
                    if (_containerEnumerator.MoveNext())
                    {
                        _current = _containerEnumerator.Current;
                        break;
                    }
                    else
                    {
                        _containerEnumerator = null;
                    }
                }

                // Past the last child, the enumerator marks itself done and returns false.
                if (++_index >= _collection._internalList.Count)
                {
                    _index = -1;
                    _current = null;
                    _done = true;
                    retVal = false;
                    break;
                }

                var cc = _collection._internalList[_index] as CollectionContainer;

                if (cc == null)
                {
                    _current = _collection._internalList[_index];
                    break;
                }

                _containerEnumerator = cc.Collection?.GetEnumerator();
            }

            return retVal;
        }

        public void Reset()
        {
            _index = -1;
            _current = null;
            _done = false;
        }

        public object? Current
        {
            get
            {
                if (_index < 0)
                    throw new InvalidOperationException("Enumeration has not started. Call MoveNext.");
                if (_done)
                    throw new InvalidOperationException("Enumeration already finished.");

                return _current;
            }
        }

        public void Dispose()
        {
            Reset();
        }
    }

    private List<object> _flatList = null!;
    private List<object> FlatList
    {
        get
        {
            // Built once on first use after an invalidation. For example, children [a, container
            // of x and y, b] flatten to [a, x, y, b].
            if (_flatList is null)
            {
                _flatList = new List<object>();
                var e = new FlatteningEnumerator(this);

                while (e.MoveNext())
                    _flatList.Add(e.Current!);
            }
            return _flatList;
        }
    }

    private void InvalidateFlatList()
    {
        _flatList = null!;
    }

    #region INotifyCollectionChanged
    public event NotifyCollectionChangedEventHandler? CollectionChanged;

    private void OnCollectionChanged(NotifyCollectionChangedAction action)
    {
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action));
    }

    private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
    {
        // index is a direct-child index, and FlatIndex turns it into a flat position. For children
        // [a, container of 3 items, b], b at direct index 2 is reported at flat index 4.
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, item, FlatIndex(index)));
    }

    private void OnCollectionChanged(NotifyCollectionChangedAction action, object oldItem, object newItem, int index)
    {
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, newItem, oldItem, FlatIndex(index)));
    }

    /// <summary>
    /// The index in the flattened view of the direct child at <paramref name="index"/>: the items of
    /// the containers before it come first.
    /// </summary>
    private int FlatIndex(int index) => _internalList.Take(index).Sum(x => x is CollectionContainer cc ? cc.Collection?.Cast<object>().Count() ?? 0 : 1);

    private void OnContainerCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Any change inside a container is reported as Reset, because the cached flat list no
        // longer matches and the positions are not mapped.
        InvalidateFlatList();
        OnCollectionChanged(NotifyCollectionChangedAction.Reset);
    }

    // Start / stop listening for changes to the given collection
    private void StartListeningTo(CollectionContainer cc)
    {
        // Throws before the child is added, so a rejected container leaves the collection
        // unchanged.
        if (_containerLifetimes.ContainsKey(cc))
            throw new ArgumentException("CompositeCollection can accept only CollectionContainers it does not already have.", nameof(cc));

        _containerLifetimes[cc] = new WeakSubscriptionLifetime();
        CollectionChangedWeakEventManager.AddHandler(cc, OnContainerCollectionChanged, _containerLifetimes[cc]);
    }

    private void StopListeningTo(CollectionContainer cc)
    {
        // Assumes the container was started; callers pass only containers taken from the children.
        _containerLifetimes[cc].Dispose();
        _containerLifetimes.Remove(cc);
    }

    #endregion

    #region IEnumerable, IEnumerable<T>
    public IEnumerator GetEnumerator()
    {
        // Enumerates the cached flat list, so the items inside containers are included.
        return FlatList.GetEnumerator();
    }

    IEnumerator<object> IEnumerable<object>.GetEnumerator()
    {
        return FlatList.GetEnumerator();
    }

    #endregion

    #region ICollection, ICollection<T>

    /// <summary>
    /// Counts flattened items, not direct children.
    /// </summary>
    public int Count => FlatList.Count;

    public bool IsReadOnly => false;

    public int IndexOf(object? value)
    {
        // Containers are looked up by direct-child index, and other values by flat index.
        return value is CollectionContainer ? _internalList.IndexOf(value) : FlatList.IndexOf(value!);
    }

    public void CopyTo(Array array, int index)
    {
        FlatList.ToArray().CopyTo(array, index);
    }
    
    public void CopyTo(object[] array, int index)
    {
        FlatList.CopyTo(array, index);
    }

    bool ICollection.IsSynchronized => false;

    object? ICollection.SyncRoot => null;

    public int Add(object? value)
    {
        if (value is CollectionContainer cc)
            // Performing this check before adding new item removes the infinite loop bug.
            StartListeningTo(cc);

        _internalList.Add(value!);

        // find out where it landed
        var index = _internalList.Count - 1;
        // The cache is cleared before the event is raised, so handlers that read the collection
        // see the new contents.
        InvalidateFlatList();
        if (value is CollectionContainer)
            OnCollectionChanged(NotifyCollectionChangedAction.Reset);
        else
            OnCollectionChanged(NotifyCollectionChangedAction.Add, value!, index);

        // Returns the direct-child index, which differs from the item's flat index when a
        // non-empty container comes before it.
        return index;
    }

    void ICollection<object>.Add(object value)
    {
        Add(value);
    }

    public void Clear()
    {
        // Every child container is unsubscribed before the list is emptied, so none keeps raising
        // Reset afterwards.
        _internalList.OfType<CollectionContainer>().ToList().ForEach(StopListeningTo);
        _internalList.Clear();
        InvalidateFlatList();
        OnCollectionChanged(NotifyCollectionChangedAction.Reset);
    }

    public bool Contains(object? value)
    {
        return value is CollectionContainer ? _internalList.Contains(value) : FlatList.Contains(value!);
    }

    public void Insert(int index, object value)
    {
        // index counts direct children, so the flat Count is not the upper bound here.
        if (index < 0 || index > _internalList.Count)
            throw new ArgumentOutOfRangeException(nameof(index), "index is less than zero or greater than the number of direct children.");

        if (value is CollectionContainer cc)
            // Performing this check before adding new item removes the infinite loop bug.
            StartListeningTo(cc);

        _internalList.Insert(index, value);

        InvalidateFlatList();
        if (value is CollectionContainer)
            OnCollectionChanged(NotifyCollectionChangedAction.Reset);
        else
            OnCollectionChanged(NotifyCollectionChangedAction.Add, value, index);
    }

    public void Remove(object? value)
    {
        // Only direct children are searched: an item that appears only inside a container is not
        // found, and nothing happens.
        var index = _internalList.IndexOf(value!);

        if (index >= 0)
            RemoveAt(index);
    }

    bool ICollection<object>.Remove(object value)
    {
        var index = _internalList.IndexOf(value);

        if (index >= 0)
        {
            RemoveAt(index);
            return true;
        }
        return false;
    }

    public void RemoveAt(int index)
    {
        // index is a direct-child index here; a removed plain item is reported at its flat
        // position.
        if (0 <= index && index < _internalList.Count)
        {
            var value = _internalList[index];

            if (value is CollectionContainer cc)
                StopListeningTo(cc);

            _internalList.RemoveAt(index);
            InvalidateFlatList();
            if (value is CollectionContainer)
                OnCollectionChanged(NotifyCollectionChangedAction.Reset);
            else
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, value, index);
        }
        else
        {
            throw new ArgumentOutOfRangeException(nameof(index), "index is less than zero or greater than or equal to Count.");
        }
    }

    #endregion

    #region IList, IList<T>

    bool IList.IsFixedSize => false;

    bool IList.IsReadOnly => false;

    public object this[int index]
    {
        get => FlatList[index];
        set
        {
            // The setter replaces the direct child at index, while the getter reads the flat list.
            var oldValue = _internalList[index];

            // The old container is unsubscribed before the new one is started, so putting the same
            // container back in its own slot does not throw.
            if (oldValue is CollectionContainer oldCC)
                StopListeningTo(oldCC);

            if (value is CollectionContainer cc)
                // Performing this check before adding new item removes the infinite loop bug.
                StartListeningTo(cc);

            _internalList[index] = value;
            InvalidateFlatList();
            if (oldValue is CollectionContainer || value is CollectionContainer)
                OnCollectionChanged(NotifyCollectionChangedAction.Reset);
            else
                OnCollectionChanged(NotifyCollectionChangedAction.Replace, oldValue, value, index);
        }
    }

    #endregion
}

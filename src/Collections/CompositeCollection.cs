using System.Collections.Specialized;
using Eltador.Data;

namespace Eltador.Collections;

/// <summary>
/// Represents a flat collection of objects which are considered a single logical collection.  This can 
/// be useful when displaying multiple collections together in a collection control such as a ListBox.
/// </summary>
/// <remarks>
/// Changes to the individual collections which are added to the CompositeCollection require notifications
/// that the collection has changed.  INotifyCollectionChanged is the typical mechanism for this.  
/// Since a CompositeCollection is itself a collection, any changes to the CompositeCollection
/// itself will also raise CollectionChanged events. This is an important consideration when using
/// operations like Items.Clear().
/// </remarks>
public class CompositeCollection : System.Collections.IList, System.Collections.Generic.IList<object>, System.Collections.Generic.IReadOnlyList<object>, INotifyCollectionChanged
{
    /// <summary>
    /// Cache of the flattened view. It is null until first read and is rebuilt lazily, so every
    /// mutation only has to null it and never patch it in place.
    /// </summary>
    private System.Collections.Generic.List<object>? _flatList;
    private System.Collections.Generic.List<object> FlatList
    {
        get
        {
            if (_flatList == null)
            {
                _flatList = new System.Collections.Generic.List<object>();
                // Flattening walks _internalList in order: plain items are copied as they are and
                // each CollectionContainer is expanded into its Collection's items at its
                // position. For example, [a, container(b, c), d] becomes [a, b, c, d].
                var e = new FlatteningEnumerator(this);
                while (e.MoveNext())
                {
                    _flatList.Add(e.Current);
                }
            }
            return _flatList;
        }
    }
    /// <summary>
    /// Holds the direct children: plain items and CollectionContainer instances, unexpanded.
    /// Insert, RemoveAt, Remove and the setter index into this list, not into the flattened view.
    /// </summary>
    private readonly System.Collections.Generic.List<object> _internalList = new System.Collections.Generic.List<object>();
    /// <summary>
    /// One lifetime per listened-to container. Disposing it ends the weak subscription set up in
    /// StartListeningTo.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<CollectionContainer, WeakSubscriptionLifetime> _containerLifetimes = new System.Collections.Generic.Dictionary<CollectionContainer, WeakSubscriptionLifetime>();

    private void InvalidateFlatList()
    {
        _flatList = null;
    }

    #region Public Events
    /// <summary>
    /// Event raised when the collection changes.
    /// </summary>
    public event System.Collections.Specialized.NotifyCollectionChangedEventHandler? CollectionChanged;

    private void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedAction action)
    {
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action));
    }

    private void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedAction action, object item, int index)
    {
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, item, FlatIndex(index)));
    }

    private void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedAction action, object oldItem, object newItem, int index)
    {
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, newItem, oldItem, FlatIndex(index)));
    }

    /// <summary>
    /// The index in the flattened view of the direct child at <paramref name="index"/>: the items of
    /// the containers before it come first.
    /// </summary>
    private int FlatIndex(int index) => _internalList.Take(index).Sum(x => x is CollectionContainer container ? container.Collection?.Cast<object>().Count() ?? 0 : 1);
    #endregion

    #region Private Methods
    /// <summary>
    /// A change inside any container can shift flat indexes in ways that cannot be mapped cheaply,
    /// so the cache is dropped and a Reset is raised instead of an item-level event.
    /// </summary>
    private void OnContainerCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        InvalidateFlatList();
        OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
    }

    /// <summary>
    /// Throws if the container is already listened to, so a container is never subscribed twice.
    /// This must run before the container is put into _internalList.
    /// </summary>
    private void StartListeningTo(CollectionContainer cc)
    {
        if (_containerLifetimes.ContainsKey(cc))
        {
            throw new ArgumentException("CompositeCollection can accept only CollectionContainers it does not already have.", "cc");
        }

        // Add to collection of lifetimes
        _containerLifetimes[cc] = new WeakSubscriptionLifetime();

        // Subscribe to collection changed events
        CollectionChangedWeakEventManager.AddHandler(cc, OnContainerCollectionChanged, _containerLifetimes[cc]);
    }

    /// <summary>
    /// Assumes cc was registered by StartListeningTo; the dictionary indexer throws
    /// KeyNotFoundException otherwise.
    /// </summary>
    private void StopListeningTo(CollectionContainer cc)
    {
        _containerLifetimes[cc].Dispose();
        _containerLifetimes.Remove(cc);
    }
    #endregion

    #region Public Methods

    #region IEnumerable Members

    /// <summary>
    /// Returns an enumerator for the flattened view of the collection.
    /// </summary>
    public System.Collections.IEnumerator GetEnumerator()
    {
        return FlatList.GetEnumerator();
    }
    #endregion
    #endregion
    #region IEnumerable<object> Members

    System.Collections.Generic.IEnumerator<object> System.Collections.Generic.IEnumerable<object>.GetEnumerator()
    {
        return FlatList.GetEnumerator();
    }

    #endregion

    /// <summary>
    /// Returns the number of items in the flattened view of the collection.
    /// </summary>
    public int Count
    {
        get { return FlatList.Count; }
    }

    public bool IsReadOnly
    {
        get { return false; }
    }

    bool System.Collections.IList.IsReadOnly
    {
        get { return false; }
    }

    /// <summary>
    /// Gets the index of the item in the flattened view of the collection
    /// </summary>
    /// <param name="value">the item to retrieve the index of in the flattened view of the collection</param>
    /// <returns>the index of the item in the flattened view of the collection</returns>
    public int IndexOf(object? value)
    {
        // For a container the result is its position among the direct children. For any other
        // value it is the position in the flattened view, so the two kinds of result use different
        // index spaces.
        if (value is CollectionContainer container)
        {
            return _internalList.IndexOf(container);
        }

        return FlatList.IndexOf(value!);
    }

    /// <summary>
    /// Copies all of the items in the collection to an array.
    /// </summary>
    public void CopyTo(System.Array array, int index)
    {
        // Copying through ToArray lets Array.CopyTo handle arrays of any element type or rank
        // rules it supports.
        FlatList.ToArray().CopyTo(array, index);
    }

    /// <summary>
    /// Copies all of the items in the collection to an array.
    /// </summary>
    public void CopyTo(object[] array, int index)
    {
        FlatList.CopyTo(array, index);
    }

    bool System.Collections.ICollection.IsSynchronized
    {
        get { return false; }
    }

    /// <summary>
    /// Returns null, so callers cannot lock on this collection; it is not synchronized.
    /// </summary>
    object? System.Collections.ICollection.SyncRoot
    {
        get { return null; }
    }

    /// <summary>
    /// Adds an item or a CollectionContainer to the composite collection.
    /// </summary>
    public int Add(object? value)
    {
        if (value is CollectionContainer container)
        {
            StartListeningTo(container);
        }

        _internalList.Add(value!);

        // The index into _internalList, where the value landed; the event raises its flat index.
        int index = _internalList.Count - 1;

        InvalidateFlatList();

        // Adding a container inserts an unknown number of flat items, so only a Reset can describe
        // it.
        if (value is CollectionContainer)
        {
            OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
        }
        else
        {
            OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Add, value!, index);
        }

        return index;
    }

    void System.Collections.Generic.ICollection<object>.Add(object value)
    {
        Add(value);
    }

    /// <summary>
    /// Removes all items and CollectionContainers.
    /// </summary>
    public void Clear()
    {
        // The list of containers is copied with ToList first, so StopListeningTo runs over a
        // snapshot before _internalList is cleared.
        _internalList.OfType<CollectionContainer>().ToList().ForEach(StopListeningTo);
        _internalList.Clear();

        InvalidateFlatList();

        OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
    }

    /// <summary>
    /// Whether or not a value is contained in the collection.
    /// </summary>
    public bool Contains(object? value)
    {
        // Containers are looked up as direct children. Other values are searched in the flattened
        // view, so an item found only inside a container still counts as contained.
        if (value is CollectionContainer)
        {
            return _internalList.Contains(value);
        }

        return FlatList.Contains(value!);
    }

    /// <summary>
    /// Inserts an item or a CollectionContainer into the internal list at the specified index.
    /// </summary>
    public void Insert(int index, object? value)
    {
        if (index < 0 || index > _internalList.Count)
        {
            throw new ArgumentOutOfRangeException("index", "index is less than zero or greater than the number of direct children.");
        }

        if (value is CollectionContainer container)
        {
            StartListeningTo(container);
        }

        // Listening starts before the insert, so a duplicate container throws and leaves the list
        // unchanged. An index out of range throws before the subscription is made.
        _internalList.Insert(index, value!);

        InvalidateFlatList();

        if (value is CollectionContainer)
        {
            OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
        }
        else
        {
            OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Add, value!, index);
        }
    }

    /// <summary>
    /// Removes an item or a CollectionContainer from the collection.
    /// </summary>
    public void Remove(object? value)
    {
        // Only direct children are removed. An item that exists only inside a container is not
        // found here and is left alone.
        int index = _internalList.IndexOf(value!);
        if (index >= 0)
        {
            RemoveAt(index);
        }
    }

    bool System.Collections.Generic.ICollection<object>.Remove(object value)
    {
        int index = _internalList.IndexOf(value);
        if (index >= 0)
        {
            RemoveAt(index);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes the item at the specified index.
    /// </summary>
    public void RemoveAt(int index)
    {
        // The valid range is 0 to the number of direct children minus one, which is not Count,
        // because Count measures the flattened view.
        if (0 <= index && index < _internalList.Count)
        {
            var currentValue = _internalList[index];

            if (currentValue is CollectionContainer container)
            {
                StopListeningTo(container);
            }

            _internalList.RemoveAt(index);

            InvalidateFlatList();

            if (currentValue is CollectionContainer)
            {
                OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
            }
            else
            {
                OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, currentValue, index);
            }
        }
        else
        {
            throw new ArgumentOutOfRangeException("index", "index is less than zero or greater than or equal to Count.");
        }
    }

    bool System.Collections.IList.IsFixedSize
    {
        get { return false; }
    }

    #region IList<object> Members

    /// <summary>
    /// Reading this indexer uses the flattened view, but writing it uses the index of a direct
    /// child. So this[i] = this[i] can target a different element when a container comes before i.
    /// </summary>
    public object this[int index]
    {
        get
        {
            return FlatList[index];
        }
        set
        {
            // The old container's subscription ends before the new one starts. That allows the
            // same container to be assigned back into its own slot without StartListeningTo
            // throwing.
            var currentValue = _internalList[index];

            if (currentValue is CollectionContainer container)
            {
                StopListeningTo(container);
            }

            if (value is CollectionContainer cc)
            {
                StartListeningTo(cc);
            }

            _internalList[index] = value;

            InvalidateFlatList();

            if (currentValue is CollectionContainer || value is CollectionContainer)
            {
                OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
            }
            else
            {
                OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Replace, currentValue, value, index);
            }
        }
    }

    #endregion

    /// <summary>
    /// Walks the direct children, stepping into each container's Collection in turn. It reads
    /// _internalList live, so the list must not change during a walk; FlatList consumes the
    /// enumerator at once.
    /// </summary>
    private class FlatteningEnumerator : System.Collections.IEnumerator, System.Collections.Generic.IEnumerator<object>
    {
        public FlatteningEnumerator(CompositeCollection collection)
        {
            _collection = collection;
            Reset();
        }

        #region IEnumerator Members

        public bool MoveNext()
        {
            // While a container is being walked, its enumerator is drained before _index moves on.
            if (_containerEnumerator != null)
            {
                // We are currently enumerating this item's enumerator.
                if (_containerEnumerator.MoveNext())
                {
                    _current = _containerEnumerator.Current;
                    return true;
                }
                else
                {
                    (_containerEnumerator as IDisposable)?.Dispose();
                    _containerEnumerator = null;
                }
            }

            // Move to next item in the parent's items.
            if (++_index < _collection._internalList.Count)
            {
                var containerOrItem = _collection._internalList[_index];
                if (!(containerOrItem is CollectionContainer container))
                {
                    _current = containerOrItem;
                    return true;
                }
                {
                    // A container whose Collection is null yields a null enumerator. The recursive
                    // MoveNext then skips to the next child, so such a container contributes no
                    // items.
                    _containerEnumerator = container.Collection?.GetEnumerator();
                }

                // Recursion depth grows with each run of consecutive empty or null containers.
                return MoveNext();
            }

            // On finishing, _index goes back to -1, so reading Current afterwards reports "not
            // started" rather than "finished".
            _index = -1;
            _current = null;
            _done = true;

            return false;
        }

        public void Reset()
        {
            (_containerEnumerator as IDisposable)?.Dispose();
            _containerEnumerator = null;
            _index = -1;
            _current = null;
            _done = false;
        }

        public object Current
        {
            get
            {
                if (_index < 0)
                {
                    throw new InvalidOperationException("Enumeration has not started. Call MoveNext.");
                }
                else if (_done)
                {
                    throw new InvalidOperationException("Enumeration already finished.");
                }
                else
                {
                    return _current!;
                }
            }
        }

        public void Dispose()
        {
            Reset();
        }

        #endregion

        private readonly CompositeCollection _collection;
        private int _index;
        private object? _current;
        private System.Collections.IEnumerator? _containerEnumerator;
        private bool _done;
    }
}

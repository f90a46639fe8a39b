/*
 * Mirrors a source collection and keeps its items in the order a comparer gives. Sort rebuilds the
 * view by inserting each source item through a recursive binary search. Items added to the source
 * use the same insertion, removed items are taken out by equality, and a Reset sorts again with
 * the stored comparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Eltador.Data;

public sealed class SortedObservableCollection<T> : BaseObservableCollection<T>, ISortedCollection<T>
{
    /// <summary>
    /// Set by every Sort overload before the rebuild, and the constructors always call Sort, so it
    /// is set after construction.
    /// </summary>
    private IComparer<T> _comparer = null!;

    /// <summary>
    /// Initialises a new instance of <see cref="SortedObservableCollection{T}"/>.
    /// </summary>
    /// <param name="source">The source collection to mirror</param>
    /// <param name="compareFunc">The comparing function to use for sorting</param>
    public SortedObservableCollection(IEnumerable<T> source, Func<T, T, int> compareFunc) : this(source, new GenericComparer(compareFunc))
    { }

    /// <summary>
    /// Initialises a new instance of <see cref="SortedObservableCollection{T}"/>.
    /// </summary>
    /// <param name="source">The source collection to mirror</param>
    /// <param name="comparer">The comparer to use for sorting</param>
    public SortedObservableCollection(IEnumerable<T> source, IComparer<T> comparer) : base(source)
    {
        // Checked before Sort so that the binary search never runs with a null comparer.
        if (comparer == null)
        {
            throw new ArgumentNullException(nameof(comparer));
        }

        Sort(comparer);
    }

    public void Sort()
    {
        Sort(_comparer);
    }

    public void Sort(Func<T, T, int> compareFunc)
    {
        Sort(new GenericComparer(compareFunc));
    }

    public void Sort(IComparer<T> comparer)
    {
        _comparer = comparer;

        using (new CollectionResetScope(this))
        {
            ObservedItems.Clear();

            foreach (var item in Source)
            {
                AddItem(item);
            }
        }
    }

    protected override void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Move has no case here, since a reorder in the source does not change the sorted order.
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                SourceItemsInserted(e.NewItems!);
                break;
            case NotifyCollectionChangedAction.Remove:
                SourceItemsRemoved(e.OldItems!);
                break;
            case NotifyCollectionChangedAction.Replace:
                SourceItemsRemoved(e.OldItems!);
                SourceItemsInserted(e.NewItems!);
                break;
            case NotifyCollectionChangedAction.Reset:
                Sort();
                break;
        }

        void SourceItemsInserted(IList items)
        {
            foreach (T item in items)
            {
                AddItem(item);
            }
        }

        void SourceItemsRemoved(IList items)
        {
            foreach (T item in items)
            {
                // Uses equality rather than the comparer, so among several equal items the first
                // one in sorted order is removed.
                ObservedItems.Remove(item);
            }
        }
    }

    private void AddItem(T item)
    {
        // if the collection is empty, just add the item.
        if (ObservedItems.Count == 0)
        {
            ObservedItems.Add(item);
            return;
        }

        // Starts from the middle of the whole range: for 4 items the bounds are 0..3 and the first
        // probe is index 2.
        AddItem(item, 0, ObservedItems.Count / 2, ObservedItems.Count - 1);
    }

    /// <summary>
    ///		Binary search implementation to find where the item is to be inserted.
    /// </summary>
    private void AddItem(T item, int leftBound, int index, int rightBound)
    {
        // Example, inserting 4 into [1, 3, 5, 7]: 5 > 4 narrows the range to 0..1 and probes 0; 1
        // < 4 narrows it to 1..1 and probes 1; 3 < 4 moves the left bound to 2, past the right
        // bound 1, so 4 is inserted at 2.
        var result = _comparer.Compare(ObservedItems[index], item);

        if (result == 0)
        {
            // An item that compares equal goes before the equal item that was found, so ties need
            // not keep source order.
            ObservedItems.Insert(index, item);
            return;
        }
        
        if (result > 0)
        {
            rightBound = index - 1;
            index = (rightBound + leftBound) / 2;

            // Clamps the probe into the narrowed range; an empty range means the insertion point
            // has been found.
            if (index > rightBound)
            {
                index = rightBound;
            }

            if (index < leftBound)
            {
                ObservedItems.Insert(leftBound, item);
                return;
            }
        }
        else
        {
            leftBound = index + 1;
            index = (rightBound + leftBound) / 2;

            if (index < leftBound)
            {
                index = leftBound;
            }

            if (index > rightBound)
            {
                ObservedItems.Insert(rightBound + 1, item);
                return;
            }
        }

        AddItem(item, leftBound, index, rightBound);
    }

    private class GenericComparer : IComparer<T>
    {
        private readonly Func<T, T, int> _compareFunc;

        public GenericComparer(Func<T, T, int> compareFunc)
        {
            _compareFunc = compareFunc;
        }

        public int Compare(T? x, T? y)
        {
            // Passes nulls straight to the function, so how nulls are handled depends on the
            // function supplied.
            return _compareFunc(x!, y!);
        }
    }
}

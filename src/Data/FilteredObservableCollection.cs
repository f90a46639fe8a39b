/*
 * Mirrors a source collection while showing only the items a filter accepts. A list of flags, one
 * per source item in source order, records which items pass, and counting over those flags maps a
 * source position to a position in the shown items. Source changes are applied step by step to
 * both the flags and the shown items. A Reset, or a call to Filter, rebuilds both from the source
 * inside a reset scope.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Eltador.Data;

public sealed class FilteredObservableCollection<T> : BaseObservableCollection<T>, IFilteredCollection<T>
{
    private Func<T, bool>? _filter;

    /// <summary>
    /// Invariant: its length equals the source count, and entry i says whether source item i is
    /// shown. Each handler below updates it in step with ObservedItems.
    /// </summary>
    private readonly ObservableCollection<bool> _sourceMatchesFilter = new();

    /// <summary>
    /// Initialises a new instance of <see cref="FilteredObservableCollection{T}"/>.
    /// </summary>
    /// <param name="source">The source collection to mirror</param>
    public FilteredObservableCollection(IEnumerable<T> source, Func<T, bool>? filter = null) : base(source)
    {
        // A null filter shows every source item.
        Filter(filter);
    }

    /// <inheritdoc />
    public void Filter(Func<T, bool>? filter)
    {
        _filter = filter;

        using (new CollectionResetScope(this))
        {
            ClearFilteredItems();
            AddNewItems(Source, _filter);
        }
    }

    /// <inheritdoc />
    public void Filter()
    {
        // Re-runs the stored filter, which picks up items whose match changed without a source
        // event.
        Filter(_filter);
    }

    #region Source collection handling

    private void ClearFilteredItems()
    {
        _sourceMatchesFilter.Clear();
        ObservedItems.Clear();
    }

    private void AddNewItems(IEnumerable<T> sourceItems, Func<T, bool>? filter)
    {
        foreach (var sourceItem in sourceItems)
        {
            if (filter == null || filter(sourceItem))
            {
                _sourceMatchesFilter.Add(true);
                ObservedItems.Add(sourceItem);
            }
            else
            {
                _sourceMatchesFilter.Add(false);
            }
        }
    }

    protected override void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                SourceItemsInserted(e.NewStartingIndex, e.NewItems!);
                break;
            case NotifyCollectionChangedAction.Move:
                // For a move, OldItems is used only for the number of items moved.
                SourceItemsMoved(e.OldStartingIndex, e.NewStartingIndex, e.OldItems!.Count);
                break;
            case NotifyCollectionChangedAction.Remove:
                SourceItemsRemoved(e.OldStartingIndex, e.OldItems!);
                break;
            case NotifyCollectionChangedAction.Replace:
                // Handled as a remove followed by an insert, so the new item is tested against the
                // filter afresh.
                SourceItemsRemoved(e.OldStartingIndex, e.OldItems!);
                SourceItemsInserted(e.NewStartingIndex, e.NewItems!);
                break;
            case NotifyCollectionChangedAction.Reset:
                Filter();
                break;
        }
    }

    private void SourceItemsMoved(int sourceOldStartIndex, int sourceNewStartIndex, int itemCount)
    {
        for (var i = 0; i < itemCount; i++)
        {
            // A block moved towards the end is moved from its last item, so its order is kept.
            var offset = sourceNewStartIndex > sourceOldStartIndex ? itemCount - 1 - i : i;
            var sourceOldIndex = sourceOldStartIndex + offset;
            var sourceNewIndex = sourceNewStartIndex + offset;

            // Read before the flags move, because afterwards this index holds a different item.
            var isMatch = _sourceMatchesFilter[sourceOldIndex];

            // get the current filtered index for this item
            var currentFilteredIndex = GetCurrentFilteredIndex(sourceOldIndex);

            // move the item in our _sourceMatchesFilter list
            _sourceMatchesFilter.Move(sourceOldIndex, sourceNewIndex);

            // get the new filtered index after moving this item
            var newFilteredIndex = GetCurrentFilteredIndex(sourceNewIndex);

            if (isMatch)
            {
                // A non-matching item moves only its flag; no shown item changes.
                ObservedItems.Move(currentFilteredIndex, newFilteredIndex);
            }
        }
    }

    /// <summary>
    /// Items are removed one by one at the same start index, since each removal shifts the next up.
    /// A shown item is removed at its place in the view, so an equal item elsewhere stays.
    /// </summary>
    private void SourceItemsRemoved(int startingIndex, IList items)
    {
        for (var i = 0; i < items.Count; i++)
        {
            // Read before the flag is removed; -1 means the item was not shown.
            var filteredIndex = GetCurrentFilteredIndex(startingIndex);
            _sourceMatchesFilter.RemoveAt(startingIndex);
            if (filteredIndex >= 0)
            {
                ObservedItems.RemoveAt(filteredIndex);
            }
        }
    }

    private void SourceItemsInserted(int startingIndex, IList items)
    {
        for (var itemIndex = 0; itemIndex < items.Count; itemIndex++)
        {
            var newItem = (T)items[itemIndex]!;
            var sourceNewIndex = startingIndex + itemIndex;
            // Computed from the flags before the new one is inserted. With flags [T, F, T],
            // inserting at source index 2 gives 1, so a matching item lands between the two shown
            // items.
            var currentFilteredIndex = GetNextFilteredIndex(sourceNewIndex);

            if (IsMatch(newItem))
            {
                _sourceMatchesFilter.Insert(sourceNewIndex, true);
                ObservedItems.Insert(currentFilteredIndex, newItem);
            }
            else
            {
                _sourceMatchesFilter.Insert(sourceNewIndex, false);
            }
        }
    }

    private bool IsMatch(T item)
    {
        return _filter == null || _filter(item);
    }

    #endregion

    #region Index Calculations

    private int GetCurrentFilteredIndex(int sourceIndex)
    {
        if (_sourceMatchesFilter[sourceIndex] == false)
        {
            return -1;
        }

        // Counts shown items up to and including this one, minus one: flags [T, F, T] give index 1
        // for source index 2.
        return _sourceMatchesFilter.Take(sourceIndex + 1).Count(isMatch => isMatch) - 1;
    }

    private int GetNextFilteredIndex(int sourceIndex)
    {
        // The number of shown items before sourceIndex, which is where a shown item inserted there
        // belongs.
        return _sourceMatchesFilter.Take(sourceIndex).Count(isMatch => isMatch);
    }

    #endregion
}

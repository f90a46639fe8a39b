/*
 * Observable collection that sends every mutation through a dispatcher, so insert, move, set,
 * remove and clear, and the events they raise, run where the dispatcher invokes them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Eltador.Collections;

public class ThreadSafeWriteAccessObservableCollection<T>: ObservableCollection<T>
{
    private readonly IDispatcher _dispatcher;

    public ThreadSafeWriteAccessObservableCollection(IDispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }

    /// <summary>
    /// The base constructor copies the initial items without calling InsertItem, so they are added
    /// before the dispatcher is assigned.
    /// </summary>
    public ThreadSafeWriteAccessObservableCollection(IDispatcher dispatcher, IEnumerable<T> collection)
        :base(collection)
    {
        _dispatcher = dispatcher;
    }


    /// <summary>
    /// Only these five mutations are dispatched; reads such as the indexer and enumeration run on
    /// the calling thread.
    /// </summary>
    protected override void InsertItem(int index, T item) => _dispatcher.Invoke(() => base.InsertItem(index, item));

    protected override void MoveItem(int oldIndex, int newIndex) => _dispatcher.Invoke(() => base.MoveItem(oldIndex, newIndex));

    protected override void SetItem(int index, T item) => _dispatcher.Invoke(() => base.SetItem(index, item));

    protected override void RemoveItem(int index) => _dispatcher.Invoke(() => base.RemoveItem(index));

    protected override void ClearItems() => _dispatcher.Invoke(() => base.ClearItems());
}

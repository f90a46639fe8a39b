/*
 * Makes the framework's read-only observable collection also satisfy a covariant interface that
 * combines indexed read access with change notification.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Eltador.Collections;

public class ReadOnlyObservableCollection<T> : System.Collections.ObjectModel.ReadOnlyObservableCollection<T>, IReadOnlyObservableCollection<T>
{
    public ReadOnlyObservableCollection(System.Collections.ObjectModel.ObservableCollection<T> list) : base(list)
    {
    }
}

public interface IReadOnlyObservableCollection<out T> : IReadOnlyList<T>, INotifyCollectionChanged { }

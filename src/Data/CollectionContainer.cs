/*
 * Wraps one enumerable as an Avalonia property and re-raises its change notifications as its own,
 * so an owner can observe the container instead of each collection. Setting Collection moves the
 * subscription from the old source to the new one. It always raises a Reset, because the whole
 * contents have changed.
 */
using System.Collections;
using System.Collections.Specialized;
using Avalonia;

namespace Eltador.Data;

/// <summary>
/// Derived from System.Windows.Controls.CollectionContainer to implement INotifyCollectionChanged
/// </summary>
public class CollectionContainer : AvaloniaObject, INotifyCollectionChanged
{
    private IEnumerable? _collection;
    
    public static readonly DirectProperty<CollectionContainer, IEnumerable?> CollectionProperty =
        AvaloniaProperty.RegisterDirect<CollectionContainer, IEnumerable?>(
            nameof(Collection), o => o.Collection, (o, v) => o.Collection = v);
    
    public IEnumerable? Collection
    {
        get => _collection;
        set => SetAndRaise(CollectionProperty, ref _collection, value);
    }

    private WeakSubscriptionLifetime? _sourceCollectionSubscriptionLifetime;

    static CollectionContainer()
    {
        // The class handler runs for every instance on each change of Collection, including when
        // it is set to null.
        CollectionProperty.Changed.AddClassHandler<CollectionContainer>(
            (s, e) => s.OnCollectionPropertyChanged(e.GetNewValue<IEnumerable>()));
    }

    public event NotifyCollectionChangedEventHandler? CollectionChanged;

    private void OnCollectionPropertyChanged(IEnumerable? newSourceCollection)
    {
        // Ending the old subscription first stops a replaced source from still raising events
        // through this container.
        _sourceCollectionSubscriptionLifetime?.Dispose();

        if (newSourceCollection is INotifyCollectionChanged observable)
        {
            _sourceCollectionSubscriptionLifetime = new WeakSubscriptionLifetime();
            CollectionChangedWeakEventManager.AddHandler(observable, OnSourceCollectionChanged, _sourceCollectionSubscriptionLifetime);
        }
        else
        {
            _sourceCollectionSubscriptionLifetime = null;
        }

        OnSourceCollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    private void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        CollectionChanged?.Invoke(this, e);
    }
}

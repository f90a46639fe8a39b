/*
 * Keeps a read-only view over an inner ObservableCollection that derived classes rebuild when a
 * source sequence changes. If the source raises collection-change events, the constructor
 * registers OnSourceCollectionChanged through CollectionChangedWeakEventManager. While a
 * CollectionResetScope is open, change notifications are suppressed. Disposing the scope raises
 * one Reset, so a bulk rebuild of ObservedItems produces a single notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Eltador.Data
{
	public abstract class BaseObservableCollection<T> : ReadOnlyObservableCollection<T>
	{
		private bool _isResetting;

		protected abstract void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e);

		protected IEnumerable<T> Source { get; }

		protected ObservableCollection<T> ObservedItems { get; }

		protected BaseObservableCollection(IEnumerable<T> source)
			: base(new ObservableCollection<T>())
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			// Items is the ObservableCollection passed to base, so this cast holds, and derived
			// classes edit the view through it.
			ObservedItems = (ObservableCollection<T>)Items;

			Source = source;

			if (Source is INotifyCollectionChanged observableCollection)
				CollectionChangedWeakEventManager.AddHandler(observableCollection, OnSourceCollectionChanged, this);
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
		{
			if (_isResetting)
				return;

			base.OnCollectionChanged(args);
		}

		protected sealed class CollectionResetScope : IDisposable
		{
			private readonly BaseObservableCollection<T> _collection;

			public CollectionResetScope(BaseObservableCollection<T> collection)
			{
				_collection = collection ?? throw new ArgumentNullException(nameof(collection));
				// Nesting is rejected because an inner Dispose would clear the flag while the
				// outer rebuild is still running.
				if (collection._isResetting)
					throw new InvalidOperationException("collection._isResetting was already set.");
				_collection._isResetting = true;
			}

			public void Dispose()
			{
				_collection._isResetting = false;
				_collection.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}
	}
}

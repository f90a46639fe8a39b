/*
 * Subscribes a handler to a collection's CollectionChanged event through WeakEventHandler.Build,
 * tying the subscription to a lifetime object. Build also gets a callback that removes the same
 * delegate from the source, and the Invoke of the wrapper it returns is adapted to the event's
 * delegate type.
 */
using System;
using System.Collections.Specialized;

namespace Eltador
{
	public static class CollectionChangedWeakEventManager
	{
		public static void AddHandler(INotifyCollectionChanged source, NotifyCollectionChangedEventHandler handler, IWeakSubscriptionLifetime lifetime)
		{
			AddHandler(source, handler, (object)lifetime);
		}

		public static void AddHandler(INotifyCollectionChanged source, NotifyCollectionChangedEventHandler handler, object lifetime)
		{
			// Declared as null first so the unsubscribe lambda can capture the variable that later
			// holds the delegate actually added to the event.
			NotifyCollectionChangedEventHandler targetOfEvent = null;
			targetOfEvent = (NotifyCollectionChangedEventHandler)WeakEventHandler.Build(new EventHandler<NotifyCollectionChangedEventArgs>(handler.Invoke), lifetime, delegate(EventHandler<NotifyCollectionChangedEventArgs> h)
			{
				source.CollectionChanged -= targetOfEvent;
			}).Invoke;
			source.CollectionChanged += targetOfEvent;
		}
	}
}

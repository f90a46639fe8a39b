/*
 * Subscribes weakly to PropertyChanged with optional filtering by property name. The arguments are
 * checked first, the handler is wrapped to pass only the listed names when any are given, and the
 * result goes through WeakEventHandler.Build with a callback that removes it from the source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Eltador
{
	public static class PropertyChangedWeakEventManager
	{
		public static void AddHandler(INotifyPropertyChanged source, PropertyChangedEventHandler handler, IWeakSubscriptionLifetime lifetime, params string[] properties)
		{
			AddHandler(source, handler, (object)lifetime, properties);
		}

		public static void AddHandler(INotifyPropertyChanged source, PropertyChangedEventHandler handler, object lifetime, params string[] properties)
		{
			// Rejecting a string matters because a property name given in the lifetime position
			// would otherwise bind to the object overload.
			if (lifetime is string)
			{
				throw new ArgumentException($"You have accidentally supplied the property name '{lifetime}' as the '{nameof(lifetime)}' argument! Please provide either 'this' or a valid IWeakSubscriptionLifetime as a '{nameof(lifetime)}' argument!", nameof(lifetime));
			}
			if (properties.Any(string.IsNullOrEmpty))
			{
				throw new ArgumentException("If you want to listen to ALL property changes, simply omit the 'properties' argument. Do not use 'null' or 'string.Empty' as the property name argument!", "properties");
			}
			// With no names, every event is forwarded, including those whose PropertyName is null
			// or empty; with names, the filter drops those events.
			EventHandler<PropertyChangedEventArgs> innerHandler = ((properties.Length != 0) ? BuildWrappedEventHandler(handler, properties) : new EventHandler<PropertyChangedEventArgs>(handler.Invoke));
			PropertyChangedEventHandler targetOfEvent = null;
			targetOfEvent = (PropertyChangedEventHandler)WeakEventHandler.Build(innerHandler, lifetime, delegate(EventHandler<PropertyChangedEventArgs> h)
			{
				source.PropertyChanged -= targetOfEvent;
			}).Invoke;
			source.PropertyChanged += targetOfEvent;
		}

		private static EventHandler<PropertyChangedEventArgs> BuildWrappedEventHandler(PropertyChangedEventHandler innerHandler, string[] properties)
		{
			// The set is built once per subscription, so each event costs one hash lookup, and
			// duplicate names collapse.
			HashSet<string> propertySet = new HashSet<string>(properties);
			return delegate(object sender, PropertyChangedEventArgs e)
			{
				if (!string.IsNullOrEmpty(e.PropertyName) && propertySet.Contains(e.PropertyName))
				{
					innerHandler(sender, e);
				}
			};
		}
	}
}

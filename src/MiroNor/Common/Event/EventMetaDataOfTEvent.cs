/*
 * Caches, per event type, the name read from a freshly constructed instance and a filter on that
 * name, both built once in the static constructor.
 */
using System;

namespace MiroNor.Common.Event
{
	public static class EventMetaData<TEvent>
		where TEvent : EventPrototype, new()
	{
		private static readonly string _eventName;
		private static readonly EventFilter<TEvent> _filter;

		static EventMetaData()
		{
			var @event = new TEvent();

			_eventName = @event.EventName;
			// A sealed type matches its exact name only; an unsealed one also matches names that
			// start with it.
			Compare compare = typeof(TEvent).IsSealed ? Compare.Equal : Compare.Equal | Compare.StartsWithOrEqual;
			_filter = new MemberCompareEventFilter(
				new EventName(),
				compare,
				new Constant(_eventName)
			);
		}

		public static string EventName
		{
			get { return _eventName; }
		}

		public static EventFilter< TEvent > Filter
		{
			get { return _filter; }
		}

		public static EventFilter< TEvent > FilterFor(Guid clientId)
		{
			return Filter & EventFilter.ForClientId(clientId);
		}
	}
}

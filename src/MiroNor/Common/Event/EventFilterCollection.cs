/*
 * Factory that returns a SimpleEventFilterCollection, with a shorthand overload for plain
 * Action<Event> listeners.
 */
using System;

namespace MiroNor.Common.Event
{
	public static class EventFilterCollection
	{
		public static IEventFilterCollection< TListener > Default< TListener >()
		{
			return new SimpleEventFilterCollection< TListener >();
		}

		public static IEventFilterCollection< Action< Event > > Default()
		{
			return Default< Action< Event > >();
		}
	}
}

/*
 * Base for types that carry an optional EventFilter and compare equal by that filter alone. Two
 * wrappers, or a wrapper and a filter, are equal when their filters are equal.
 */
using System;

namespace MiroNor.Common.Event
{
	public abstract class EventFilterWrapper : IEquatable<EventFilterWrapper>, IEquatable<EventFilter>
	{
		private readonly EventFilter _filter;

		protected EventFilterWrapper(EventFilter filter = null)
		{
			_filter = filter;
		}

		public EventFilter Filter
		{
			get { return _filter; }
		}

		public static implicit operator EventFilter(EventFilterWrapper wrapper)
		{
			// A null wrapper converts to null, but a wrapper holding no filter converts to
			// Everything.
			return wrapper == null ? null : (wrapper.Filter ?? EventFilter.Everything);
		}

		public override bool Equals(object obj)
		{
			var other = obj as EventFilterWrapper;

			return other != null ? Equals(other) : Equals(obj as EventFilter);
		}

		public bool Equals(EventFilterWrapper other)
		{
			if (ReferenceEquals(this, other))
				return true;

			if (other == null)
				return false;

			return Equals(other.Filter);
		}

		public bool Equals(EventFilter filter)
		{
			return Equals(Filter, filter);
		}

		public override int GetHashCode()
		{
			return Filter == null ? 0 : Filter.GetHashCode();
		}
	}
}

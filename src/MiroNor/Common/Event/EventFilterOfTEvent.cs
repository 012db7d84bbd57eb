/*
 * Wraps an untyped EventFilter so it can be built from, and tested against, events of one TEvent
 * type. A null inner Filter stands for a filter that lets every event through, and each method
 * handles that case first: Matches returns true, Where and & take the other side alone, | keeps
 * the match-all wrapper, and ^ and Negate turn into a negation or Nothing. Combining never changes
 * an operand; it returns a new wrapper or one of the operands as it is.
 */
using System;
using System.Reflection;
using System.Linq.Expressions;

namespace MiroNor.Common.Event
{
	public sealed class EventFilter< TEvent > : EventFilterWrapper
		where TEvent : EventPrototype, new()
	{
		public static readonly MethodInfo Matches_MethodInfo = typeof(EventFilter<TEvent>).GetMethod("Matches");

		public EventFilter(EventFilter filter = null)
			: base(filter)
		{ }

		public EventFilter(Expression<Func<TEvent, bool>> predicate)
			: base(EventFilterParser.Parse(predicate))
		{ }

		public static EventFilter<TEvent> New(Expression<Func<TEvent, bool>> predicate)
		{
			// Starts from the filter kept in EventMetaData for TEvent and adds the predicate with
			// Where, so the result keeps that filter's conditions too.
			return EventMetaData<TEvent>.Filter.Where(predicate);
		}

		public bool Matches(TEvent @event)
		{
			return Filter == null || Filter.Matches(@event);
		}


		public EventFilter<TEvent> Where(Expression<Func<TEvent, bool>> predicate)
		{
			if (Filter == null)
			{
				return new EventFilter<TEvent>(predicate);
			}

			return new EventFilter<TEvent>(Filter & EventFilterParser.Parse(predicate));
		}

		public static EventFilter<TEvent> Parse(Expression<Func<TEvent, bool>> predicate)
		{
			return predicate.Parse();
		}

		public static implicit operator EventFilter< TEvent > (EventFilter filter)
		{
			// A null filter converts to null, not to a match-all wrapper, so the operators below
			// throw when it is their left side.
			return filter == null ? null : new EventFilter<TEvent>(filter);
		}

		public static EventFilter< TEvent > operator &(EventFilter< TEvent > left, EventFilter right)
		{
			if (left == null)
				throw new ArgumentNullException("left");

			if (right == null)
				return left;

			if (left.Filter == null)
			{
				return new EventFilter< TEvent >(right);
			}

			return new EventFilter< TEvent >(left.Filter & right);
		}

		public static EventFilter< TEvent > operator |(EventFilter< TEvent > left, EventFilter right)
		{
			if (left == null)
				throw new ArgumentNullException("left");

			if (right == null)
				return left;

			if (left.Filter == null)
			{
				return left;
			}

			return new EventFilter< TEvent >(left.Filter | right);
		}

		public static EventFilter< TEvent > operator ^(EventFilter< TEvent > left, EventFilter right)
		{
			if (left == null)
				throw new ArgumentNullException("left");

			if (right == null)
				return left;

			if (left.Filter == null)
			{
				// Everything xor right holds exactly where right does not, so the result is
				// right's negation.
				return new EventFilter< TEvent >(right.Negate());
			}

			return new EventFilter< TEvent >(left.Filter ^ right);
		}

		public static EventFilter< TEvent > operator !(EventFilter< TEvent > filter)
		{
			if (filter == null)
				throw new ArgumentNullException("filter");

			return filter.Negate();
		}

		public EventFilter< TEvent > Negate()
		{
			if (Filter == null)
				return new EventFilter< TEvent >(EventFilter.Nothing);

			return new EventFilter< TEvent >(Filter.Negate());
		}
	}
}

/*
 * Combines child filters with And, Or or Xor. Public construction goes through New, which flattens
 * children of the same grouping, while Negate and Rest use the private constructors, which skip
 * that flattening. The child array is not changed after construction, which is why Negate clones
 * it before editing. An empty And matches like Everything, and an empty Or or Xor matches like
 * Nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace MiroNor.Common.Event
{
	[DataContract(Namespace = "")]
	public sealed class GroupingEventFilter : EventFilter, IEquatable<GroupingEventFilter>
	{
		[DataMember]
		public readonly Grouping Grouping;

		[DataMember]
		private readonly EventFilter[] _filters;

		private GroupingEventFilter(Grouping grouping, params EventFilter[] filters)
		{
			if (!Enum.IsDefined(typeof(Grouping), grouping))
				throw new ArgumentOutOfRangeException("grouping");

			if (filters == null)
				throw new ArgumentNullException("filters");

			if (filters.Any(filter => filter == null))
				throw new ArgumentException("No element of filters should be null.", "filters");

			Grouping = grouping;
			_filters = filters;
		}

		private GroupingEventFilter(Grouping grouping, IEnumerable<EventFilter> filters)
			: this(grouping, filters.ToArray())
		{ }

		public static GroupingEventFilter New(Grouping grouping, params EventFilter[] filters)
		{
			return New(grouping, (IEnumerable<EventFilter>)filters);
		}

		/// <summary>
		/// Flattening goes one level deep: And(And(a, b), c) becomes And(a, b, c), while And(Or(a,
		/// b), c) keeps the Or as one child.
		/// </summary>
		public static GroupingEventFilter New(Grouping grouping, IEnumerable<EventFilter> filters)
		{
			var newFilters = new List<EventFilter>();

			foreach (EventFilter filter in filters)
			{
				var asGrouping = filter as GroupingEventFilter;
				if (asGrouping != null && asGrouping.Grouping == grouping)
				{
					newFilters.AddRange(asGrouping.Filters);
				}
				else
				{
					newFilters.Add(filter);
				}
			}

			return new GroupingEventFilter(grouping, newFilters);
		}

		private static EventFilter[] Clone(EventFilter[] filters)
		{
			var result = new EventFilter[filters.Length];
			Array.Copy(filters, result, filters.Length);
			return result;
		}

		public ReadOnlyCollection< EventFilter > Filters
		{
			get { return Array.AsReadOnly(_filters); }
		}

		public EventFilter First
		{
			get { return _filters.Length > 0 ? _filters[0] : EmptyEquivalent; }
		}

		/// <summary>
		/// With two children Rest is the second child itself; with more it is a new group of the
		/// remaining ones. With zero or one child it is EmptyEquivalent.
		/// </summary>
		public EventFilter Rest
		{
			get
			{
				if (_filters.Length < 2)
					return EmptyEquivalent;

				if (_filters.Length == 2)
					return _filters[1];

				var newFilters = new EventFilter[_filters.Length - 1];
				Array.Copy(_filters, 1, newFilters, 0, newFilters.Length);
				return new GroupingEventFilter(Grouping, newFilters);
			}
		}

		public EventFilter EmptyEquivalent
		{
			get
			{
				switch (Grouping)
				{
					case Grouping.And:
						return Everything;

					case Grouping.Or:
					case Grouping.Xor:
						return Nothing;

					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		public override bool Matches(Event @event)
		{
			switch (Grouping)
			{
				case Grouping.And:
					return _filters.All(filter => filter.Matches(@event));

				case Grouping.Or:
					return _filters.Any(filter => filter.Matches(@event));

				case Grouping.Xor:
					// Xor is true when an odd number of children match. For example, three
					// children with two matches gives 2 % 2 = 0, which is false.
					return _filters.Count(filter => filter.Matches(@event)) % 2 == 1;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// And and Or swap under De Morgan's law, with every child negated. Xor is negated by
		/// negating only its first child, which flips the parity; an empty Xor matches nothing, so
		/// its negation is Everything.
		/// </summary>
		public override EventFilter Negate()
		{
			switch (Grouping)
			{
				case Grouping.And:
					return new GroupingEventFilter(Grouping.Or, _filters.Select(filter => filter.Negate()));
				case Grouping.Or:
					return new GroupingEventFilter(Grouping.And, _filters.Select(filter => filter.Negate()));
				case Grouping.Xor:
					if (_filters.Length == 0)
						return EventFilter.Everything;

					EventFilter[] newFilters = Clone(_filters);
					newFilters[0] = newFilters[0].Negate();
					return new GroupingEventFilter(Grouping.Xor, newFilters);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public override bool Equals(EventFilter other)
		{
			return Equals(other as GroupingEventFilter);
		}

		public bool Equals(GroupingEventFilter other)
		{
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			if (!Equals(Grouping, other.Grouping))
				return false;

			// Order-sensitive: And(a, b) and And(b, a) are not equal, consistent with the
			// order-sensitive hash.
			return _filters.SequenceEqual(other._filters);
		}

		public override string ToString()
		{
			string separator = " " + Grouping.AsCSharp() + " ";
			return "(" + string.Join(separator, _filters.Select(filter => filter.ToString())) + ")";
		}

		public override int GetHashCode()
		{
			return _filters.Aggregate(
				Grouping.GetHashCode(),
				(hashCode, filter) => (hashCode * 397) ^ filter.GetHashCode()
			);
		}
	}
}

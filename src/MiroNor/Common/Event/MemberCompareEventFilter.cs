/*
 * A single comparison between two Comparables, each resolved against the event when matching,
 * joined by a Compare value that may combine flags such as IgnoreCase. Negation and mirroring
 * rewrite the Compare where possible. Equality and hashing cover all three fields.
 */
using System;
using System.Runtime.Serialization;

namespace MiroNor.Common.Event
{
	[DataContract(Namespace = "")]
	public sealed class MemberCompareEventFilter : EventFilter, IEquatable<MemberCompareEventFilter>
	{
		[DataMember]
		public readonly Comparable Left;

		[DataMember]
		public readonly Compare Compare;

		[DataMember]
		public readonly Comparable Right;

		public MemberCompareEventFilter(Comparable left, Compare compare, Comparable right)
		{
			if (left == null)
				throw new ArgumentNullException("left");

			if (right == null)
				throw new ArgumentNullException("right");

			Left = left;
			Compare = compare;
			Right = right;
		}

		public static MemberCompareEventFilter Simple(string dataName, Compare compare, object value)
		{
			return new MemberCompareEventFilter(new EventData(dataName), compare, new Constant(value));
		}

		public static MemberCompareEventFilter Contains(string dataName)
		{
			// Compares the named entry against a None comparable with NotEqual.
			return new MemberCompareEventFilter(new EventData(dataName), Compare.NotEqual, new None());
		}

		public override bool Matches(Event @event)
		{
			// Both sides are evaluated against the event. The right value then dispatches the
			// comparison, taking the left value as its argument.
			ValueWrapper leftValue = Left.GetValue(@event);
			return Right.GetValue(@event).DispatchMatches(leftValue, Compare);
		}

		public override EventFilter Negate()
		{
			Compare compare;
			if (Compare.TryNegate(out compare))
			{
				return new MemberCompareEventFilter(Left, compare, Right);
			}

			// With no direct negation of Compare, the filter is wrapped in a NegatingEventFilter
			// instead.
			return new NegatingEventFilter(this);
		}

		public MemberCompareEventFilter Flip()
		{
			Compare compare;
			if (Compare.TryMirror(out compare))
			{
				return new MemberCompareEventFilter(Right, compare, Left);
			}

			// With no mirrored Compare, the filter is returned as is, not swapped.
			return this;
		}

		public override string ToString()
		{
			if (Compare == Compare.StartsWithOrEqual)
			{
				return Left + ".StartsWith(" + Right + ")";
			}

			return Left + " " + Compare.AsCSharp() + " " + Right;
		}

		public override bool Equals(EventFilter other)
		{
			return Equals(other as MemberCompareEventFilter);
		}

		public bool Equals(MemberCompareEventFilter other)
		{
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			return
				Equals(Left, other.Left) &&
				Equals(Compare, other.Compare) &&
				Equals(Right, other.Right);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = Left.GetHashCode();
				hashCode = (hashCode * 397) ^ Compare.GetHashCode();
				hashCode = (hashCode * 397) ^ Right.GetHashCode();
				return hashCode;
			}
		}
	}
}

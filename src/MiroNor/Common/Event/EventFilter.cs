/*
 * Abstract base for event filters, with factory methods and operators for composing them. The
 * factories build MemberCompareEventFilter instances that compare an EventName or ClientId getter
 * with a Constant. The &, | and ^ operators combine two filters into a GroupingEventFilter, and !
 * calls the subclass's Negate. Subclasses supply Matches, Negate, the typed Equals, GetHashCode
 * and ToString, and the KnownType list lets serialization handle the four concrete filter types.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Event
{
    [DataContract(Namespace = "")]
    [KnownType(typeof(MemberCompareEventFilter))]
    [KnownType(typeof(GroupingEventFilter))]
    [KnownType(typeof(NegatingEventFilter))]
    [KnownType(typeof(ConstantEventFilter))]
    public abstract class EventFilter : IEquatable<EventFilter>, IEquatable<EventFilterWrapper>
    {
        public static readonly MethodInfo Matches_MethodInfo = typeof(EventFilter).GetMethod("Matches");

        /// <summary>
        /// Each access creates a new instance, so compare results with Equals, which checks only
        /// the flag, rather than by reference.
        /// </summary>
        public static EventFilter Everything { get { return new ConstantEventFilter(true); } }

        public static EventFilter Nothing { get { return new ConstantEventFilter(false); } }

        public static EventFilter ForClientId(Guid clientId)
        {
            return new MemberCompareEventFilter(new ClientId(), Compare.Equal, new Constant(clientId));
        }

        public static EventFilter ForName(string nameMask)
        {
            Compare compare;
            // A single trailing '*' turns the mask into a prefix test, so "Order.*" becomes
            // StartsWithOrEqual against "Order.". Any other '*' stays in the compared text, and a
            // null mask throws from EndsWith.
            if (nameMask.EndsWith("*")) { compare = Compare.StartsWithOrEqual; nameMask = nameMask.Remove(nameMask.Length - 1); }
            else { compare = Compare.Equal; }
            return new MemberCompareEventFilter(new EventName(), compare, new Constant(nameMask));
        }

        public static EventFilter ForNameAndClientId(string nameMask, Guid clientId)
        {
            return ForName(nameMask) & ForClientId(clientId);
        }

        public static GroupingEventFilter operator &(EventFilter left, EventFilter right)
        {
            // Null operands are rejected here before GroupingEventFilter.New is called.
            if (left == null) { throw new ArgumentNullException("left"); }
            if (right == null) { throw new ArgumentNullException("right"); }
            return GroupingEventFilter.New(Grouping.And, left, right);
        }

        public static GroupingEventFilter operator |(EventFilter left, EventFilter right)
        {
            if (left == null) { throw new ArgumentNullException("left"); }
            if (right == null) { throw new ArgumentNullException("right"); }
            return GroupingEventFilter.New(Grouping.Or, left, right);
        }

        public static GroupingEventFilter operator ^(EventFilter left, EventFilter right)
        {
            if (left == null) { throw new ArgumentNullException("left"); }
            if (right == null) { throw new ArgumentNullException("right"); }
            return GroupingEventFilter.New(Grouping.Xor, left, right);
        }

        public static EventFilter operator !(EventFilter filter)
        {
            if (filter == null) { throw new ArgumentNullException("filter"); }
            return filter.Negate();
        }

        /// <summary>
        /// Lets a Guid, or a string through the next operator, be used wherever an EventFilter is
        /// expected, via ForClientId and ForName.
        /// </summary>
        public static implicit operator EventFilter(Guid clientId)
        {
            return ForClientId(clientId);
        }

        public static implicit operator EventFilter(string nameMask)
        {
            return ForName(nameMask);
        }

        public abstract bool Matches(Event @event);

        public abstract EventFilter Negate();

        public abstract bool Equals(EventFilter other);

        public abstract override string ToString();

        public sealed override bool Equals(object obj)
        {
            // A wrapper is converted to an EventFilter by its own cast operator before the typed
            // Equals runs.
            var typed = obj as EventFilter ?? (EventFilter)(obj as EventFilterWrapper);
            return Equals(typed);
        }

        public bool Equals(EventFilterWrapper wrapper)
        {
            if (wrapper == null) { return false; }
            // Compares against the wrapped Filter, matching what Equals(object) does for wrappers.
            return Equals(wrapper.Filter);
        }

        public abstract override int GetHashCode();
    }
}

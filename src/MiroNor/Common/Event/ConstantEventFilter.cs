/*
 * A filter whose answer ignores the event: Matches returns the stored flag, Negate builds a new
 * filter with the flag flipped, and equality and hashing depend only on that flag.
 */
using System;
using System.Runtime.Serialization;

namespace MiroNor.Common.Event
{
    [DataContract(Namespace = "")]
    public sealed class ConstantEventFilter : EventFilter, IEquatable<ConstantEventFilter>
    {
        /// <summary>
        /// The only state and the only serialized member; EventFilter.Everything and Nothing create
        /// instances holding true and false.
        /// </summary>
        [DataMember]
        public readonly bool WillMatch;

        public ConstantEventFilter(bool shouldMatch)
        {
            WillMatch = shouldMatch;
        }

        public override bool Matches(Event @event)
        {
            return WillMatch;
        }

        public override EventFilter Negate()
        {
            return new ConstantEventFilter(!WillMatch);
        }

        public override bool Equals(EventFilter other)
        {
            return Equals(other as ConstantEventFilter);
        }

        public bool Equals(ConstantEventFilter other)
        {
            if (other == null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            return Equals(WillMatch, other.WillMatch);
        }

        public override string ToString()
        {
            return WillMatch.ToString();
        }

        public override int GetHashCode()
        {
            return WillMatch.GetHashCode();
        }
    }
}

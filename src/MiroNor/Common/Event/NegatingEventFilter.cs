/*
 * Matches exactly the events its wrapped filter rejects. Equality, hashing and text all derive
 * from the inner filter.
 */
using System;
using System.Runtime.Serialization;

namespace MiroNor.Common.Event {
    [DataContract(Namespace = "")]
    public sealed class NegatingEventFilter : EventFilter, IEquatable<NegatingEventFilter> {
        [DataMember]
        public readonly EventFilter Filter;

        public NegatingEventFilter(EventFilter filter) {
            if (filter == null) {
                throw new ArgumentNullException(nameof(filter));
            }

            Filter = filter;
        }

        public override bool Matches(Event @event) {
            return !Filter.Matches(@event);
        }

        /// <summary>
        /// Negating a negation unwraps to the inner filter instead of nesting another wrapper.
        /// </summary>
        public override EventFilter Negate() {
            return Filter;
        }

        /// <summary>
        /// A filter that is not a NegatingEventFilter casts to null and so compares unequal.
        /// </summary>
        public override bool Equals(EventFilter other) {
            return Equals(other as NegatingEventFilter);
        }

        public bool Equals(NegatingEventFilter other) {
            if (other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            return Equals(Filter, other.Filter);
        }

        public override string ToString() {
            return "!(" + Filter + ")";
        }

        /// <summary>
        /// Complementing the inner hash keeps equal negations hashing alike while differing from
        /// the inner filter's own hash.
        /// </summary>
        public override int GetHashCode() {
            return ~Filter.GetHashCode();
        }
    }
}

/*
 * Base type for the value getters that filters compare against an event: GetValue extracts a
 * ValueWrapper, and the KnownType list lets the serializer handle the five concrete getters.
 * Equals(object) is sealed and forwards to the typed Equals, which each subclass must implement
 * together with GetHashCode and ToString.
 */
using System;
using System.Runtime.Serialization;

namespace MiroNor.Common.Event
{
    [DataContract(Namespace = "")]
    [KnownType(typeof(EventData))]
    [KnownType(typeof(EventName))]
    [KnownType(typeof(ClientId))]
    [KnownType(typeof(Constant))]
    [KnownType(typeof(None))]
    public abstract class Comparable : IEquatable<Comparable>
    {
        public abstract ValueWrapper GetValue(Event @event);

        public abstract bool Equals(Comparable other);

        public sealed override bool Equals(object obj)
        {
            return Equals(obj as Comparable);
        }

        public abstract override int GetHashCode();

        public abstract override string ToString();
    }
}

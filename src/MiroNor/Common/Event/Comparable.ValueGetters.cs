/*
 * Defines the concrete value getters that filters compare against an event. Each one takes an
 * Event and returns a ValueWrapper, taken from a key or dotted path in Data, from the event name
 * or client id, from a fixed constant, or as nothing. All are DataContract types, so filters that
 * hold them can be serialized. Each overrides Equals, GetHashCode and ToString, so two getters
 * describing the same value compare equal and print readably. State is limited to the looked-up
 * key, the constant, and caches built on first use that are not data members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;

namespace MiroNor.Common.Event
{
    /// <summary>
    /// Reads a value from the event's Data by key, falling back to a dotted path through nested
    /// dictionaries.
    /// </summary>
    [DataContract(Namespace = "")]
    public sealed class EventData : Comparable, IEquatable<EventData>
    {
        [DataMember]
        private readonly string _name;
        /// <summary>
        /// The split of _name on '.', built on first use by NameSegments; it is not a data member,
        /// so after deserialization it is null and rebuilt on demand.
        /// </summary>
        private string[] _nameSegments;

        public EventData(string name)
        {
            if (name == null) { throw new ArgumentNullException("name"); }
            _name = name;
        }

        public string Name { get { return _name; } }
        
        private string[] NameSegments
        {
            get { return _nameSegments ?? ( _nameSegments = _name.Split(new[]{'.'}) ); }
        }

        public override ValueWrapper GetValue(Event @event)
        {
            object value;
            // An exact key match is tried first, so a key that itself contains dots, such as
            // "a.b", is found before any nested lookup.
            if (@event.Data.TryGetValue(_name, out value)) { return ValueWrapper.New(value); }

            // Example: for "a.b" with Data {a: {b: 5}}, segment "a" yields the inner dictionary
            // and segment "b" yields 5, which is wrapped. If a segment is missing, or an
            // intermediate value is not an IDictionary<string, object> (container becomes null),
            // the result is None.
            if (NameSegments.Length > 1)
            {
                var container = @event.Data;
                foreach (var segment in NameSegments)
                {
                    object newContainerObject;
                    if(container != null && container.TryGetValue(segment, out newContainerObject))
                    {
                        container = newContainerObject as IDictionary<string, object>;
                        value = newContainerObject;
                    }
                    else
                    {
                        return ValueWrapper.None;
                    }
                }
            }
            
            // Reached for a single-segment name whose key was absent, where TryGetValue left value
            // null, or after a full nested walk; a null final value also maps to None.
            return value == null ? ValueWrapper.None : ValueWrapper.New(value);
        }

        public override bool Equals(Comparable other)
        {
            return Equals(other as EventData);
        }

        public bool Equals(EventData other)
        {
            if (other == null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            // Equality and the hash use only the key, compared as ordinary string equality.
            return Equals(_name, other._name);
        }

        public override int GetHashCode() { return _name.GetHashCode(); }

        public override string ToString()
        {
            return "Event[" + _name + "]";
        }
    }

    [DataContract(Namespace = "")]
    public sealed class EventName : Comparable
    {
        /// <summary>
        /// Wraps the event name as a string value. Every instance is interchangeable, so Equals
        /// checks only the type and GetHashCode returns a fixed number, distinct from those of
        /// ClientId and None.
        /// </summary>
        public override ValueWrapper GetValue(Event @event)
        {
            return new StringValueWrapper(@event.Name);
        }

        public override bool Equals(Comparable other)
        {
            return other is EventName;
        }

        public override int GetHashCode()
        {
            return 0;
        }

        public override string ToString()
        {
            return "Event.Name";
        }
    }

    [DataContract(Namespace = "")]
    public sealed class ClientId : Comparable
    {
        public override ValueWrapper GetValue(Event @event)
        {
            // Unlike EventName, the client id is wrapped as a comparable value rather than as a
            // string.
            return new ComparableValueWrapper(@event.ClientId);
        }

        public override bool Equals(Comparable other)
        {
            return other is ClientId;
        }

        public override int GetHashCode()
        {
            return 1;
        }

        public override string ToString()
        {
            return "Event.ClientId";
        }
    }

    [DataContract(Namespace = "")]
    public sealed class Constant : Comparable, IEquatable<Constant>
    {
        [DataMember]
        internal readonly object _value;
        /// <summary>
        /// Built once by GetValue from _value and reused afterwards; not serialized.
        /// </summary>
        private ValueWrapper _wrapper;
        
        /// <summary>
        /// Strings are kept as they are, because string is itself IEnumerable and would otherwise
        /// be split into a char array. Any other sequence is copied into a new object[], so later
        /// adding to or removing from the source does not change the constant.
        /// </summary>
        public Constant(object value)
        {
            var castedString = value as string;
            if(castedString != null)
            {
                _value = value;
                return;
            }

            var castedEnumerable = value as IEnumerable;
            if(castedEnumerable != null) { _value = castedEnumerable.Cast<object>().ToArray(); }
            else { _value = value; }
        }

        public object Value { get { return _value; } }

        public override ValueWrapper GetValue(Event @event)
        {
            return _wrapper ?? (_wrapper = ValueWrapper.New(_value));
        }

        public override bool Equals(Comparable other)
        {
            return Equals(other as Constant);
        }

        public bool Equals(Constant other)
        {
            if(other == null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            if(Equals(_value, other._value)) { return true; }
            // Arrays compare by reference under Equals, so two constants built from equal
            // sequences fall through to this element-wise comparison.
            return _value is object[] && other._value is object[] && ListEquals(_value, other._value);
        }

        static bool ListEquals(object value, object otherValue)
        {
            var list = (object[])value;
            var otherList = (object[])otherValue;
            if(list.Length != otherList.Length) { return false; }
            return list.SequenceEqual(otherList);
        }

        public override int GetHashCode()
        {
            var array = _value as object[];
            // Element hashes are folded so that equal arrays hash alike: [1, 2] gives
            // (17*31+1)*31+2 = 16370, and null elements count as 0.
            if(array != null) { return array.Aggregate(17, (h, o) => unchecked(h * 31 + (o != null ? o.GetHashCode() : 0))); }
            if(_value != null) { return _value.GetHashCode(); }
            return 0;
        }

        public override string ToString()
        {
            return FormatValue(_value);
        }

        /// <summary>
        /// Strings are quoted and sequences are formatted recursively, so new object[] { 1, "a" }
        /// prints as [ 1, "a" ]; null prints as null.
        /// </summary>
        public static string FormatValue(object value)
        {
            if (value == null)
                return "null";

            var castedString = value as string;
            if (castedString != null) { return "\"" + castedString + "\""; }

            var castedEnumerable = value as IEnumerable;
            if (castedEnumerable != null) { return "[ " + string.Join(", ", castedEnumerable.Cast<object>().Select(FormatValue)) + " ]"; }

            return value.ToString();
        }
    }

    [DataContract(Namespace = "")]
    public sealed class None : Comparable
    {
        /// <summary>
        /// Yields ValueWrapper.None whatever the event holds.
        /// </summary>
        public override ValueWrapper GetValue(Event @event)
        {
            return ValueWrapper.None;
        }

        public override bool Equals(Comparable other)
        {
            return other is None;
        }

        public override int GetHashCode()
        {
            return 2;
        }

        public override string ToString()
        {
            return "<none>";
        }
    }
}

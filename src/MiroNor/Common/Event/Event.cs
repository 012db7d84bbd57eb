/*
 * Represents one event: an id, a name, the issuing client, an issue time kept in UTC, and a Data
 * dictionary, plus a Properties dictionary that is not a data member. The long KnownType list
 * tells the data contract serializer which value types may appear inside Data. The public
 * constructors assign a fresh id and normalize Data through EventBuilder.EnsureCIComparer. The
 * internal constructor takes every field and is used by the As* methods and Clone to derive new
 * events. Those derived events differ in whether Data is wrapped read-only, cloned or kept, and in
 * whether the id is kept.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MiroNor.Common.Annotations;
using MiroNor.Common.Collections;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Event
{
    /// <summary>
    /// An instance of a publisated event.
    /// </summary>    
    [DataContract(Namespace = "")]
    [RefactorIdea(Description = new[] { "Add attribute to indicate data contracts that need all known types declared" })]
    [KnownType(typeof(ReadOnlyDictionary<string, object>))]
    [KnownType(typeof(Dictionary<string, object>))]
    [KnownType(typeof(MiroNor.Common.Text.MultiLingualText))]
    [KnownType(typeof(Status)), KnownType(typeof(Parameters.ValueTypes)), KnownType(typeof(Period))]
    [KnownType(typeof(SerializableType))]
    [KnownType(typeof(MiroNor.Common.Text.BinaryAudio))]
    [KnownType(typeof(MiroNor.Common.Parameters.SimpleTypedValue))]
    [KnownType(typeof(char))]
    [KnownType(typeof(decimal))]
    [KnownType(typeof(bool))]
    [KnownType(typeof(int))]
    [KnownType(typeof(long))]
    [KnownType(typeof(byte[]))]
    [KnownType(typeof(Guid))]
    [KnownType(typeof(string))]
    [KnownType(typeof(TimeSpan))]
    [KnownType(typeof(DateTime))]
    [KnownType(typeof(System.Xml.Linq.XElement))]
    [KnownType(typeof(MiroNor.Common.Parameters.Dictionary))]
    [KnownType(typeof(MiroNor.Common.Parameters.Collection))]
    [KnownType(typeof(MiroNor.Common.Location.LocationInfo))]
    [KnownType(typeof(MiroNor.Common.Parameters.RecurrenceInfo))]
    [KnownType(typeof(Uri))]
    [KnownType(typeof(MiroNor.Common.Parameters.CustomizedReference))]
    [KnownType(typeof(MiroNor.Common.Parameters.MediaFormat))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<char>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<decimal>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<bool>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<int>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<long>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<byte[]>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<Guid>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<string>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<TimeSpan>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<DateTime>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<System.Xml.Linq.XElement>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<MiroNor.Common.Parameters.Dictionary>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<MiroNor.Common.Parameters.Collection>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<MiroNor.Common.Location.LocationInfo>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<MiroNor.Common.Parameters.RecurrenceInfo>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<Uri>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<MiroNor.Common.Parameters.CustomizedReference>))]
    [KnownType(typeof(MiroNor.Common.Parameters.Parameter<MiroNor.Common.Parameters.MediaFormat>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<char>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<decimal>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<bool>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<int>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<long>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<byte[]>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<Guid>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<string>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<TimeSpan>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<DateTime>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<System.Xml.Linq.XElement>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<MiroNor.Common.Parameters.Dictionary>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<MiroNor.Common.Parameters.Collection>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<MiroNor.Common.Parameters.Parameter>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<MiroNor.Common.Location.LocationInfo>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<MiroNor.Common.Parameters.RecurrenceInfo>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<MiroNor.Common.Parameters.CustomizedReference>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<Uri>))]
    [KnownType(typeof(MiroNor.Common.Parameters.TypedValue<MiroNor.Common.Parameters.MediaFormat>))]
    public sealed class Event : IEquatable<Event>
    {
        [DataMember]
        public readonly Guid Id;
        [DataMember]
        public readonly string Name;
        [DataMember]
        public readonly Guid ClientId;
        [DataMember]
        public readonly DateTime IssuedAt;
        // Stored exactly as passed to the internal constructor; only the public constructors run
        // it through EnsureCIComparer first.
        [DataMember]
        public readonly IDictionary<string, object> Data;
        // Not a data member, so it is not carried through serialization; the constructor sets it
        // to an empty ignore-case dictionary when none is given.
        public IDictionary<string, object> Properties { get; private set; }

        // Starts with an empty dictionary whose keys ignore case, so Data["Foo"] and Data["foo"]
        // reach the same entry.
        public Event(string name, Guid clientId)
            : this(name, clientId, (IDictionary<string, object>)new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)) { }

        // Every event built here gets a new Guid and an IssuedAt of DateTime.MinValue. A Data that
        // is already a Dictionary with the invariant ignore-case comparer is stored as the same
        // instance, so later changes by the caller show through; any other dictionary is passed
        // through Clone instead.
        public Event(string name, Guid clientId, IDictionary<string, object> data)
            : this(Guid.NewGuid(), name, clientId, DateTime.MinValue, EventBuilder.EnsureCIComparer(data)) {}

        internal Event(Guid id, string name, Guid clientId, DateTime issuedAt, IDictionary<string, object> data, IDictionary<string, object> properties = null)
        {
            if(name == null) { throw new ArgumentNullException("name"); }
            if(data == null) { throw new ArgumentNullException("data"); }
                
            Id = id;
            Name = name;
            this.ClientId = clientId;
            Data = data;
            // Converted to UTC: a Local or Unspecified value is shifted by the machine's offset,
            // while a Utc value is kept as it is.
            IssuedAt = issuedAt.ToUniversalTime();            
            Properties = EventBuilder.EnsureCIComparer(properties ?? new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase));
        }
              
        // Returns a new event that is guaranteed to be immutable (calling AsReadOnly again will return the same object)
        public Event AsReadOnly()
        {
            // Once Data is a ReadOnlyDictionary the same event is returned, so repeated calls are
            // cheap and keep the identity.
            if(Data is ReadOnlyDictionary<string, object>) { return this; }            
            return new Event(Id, Name, ClientId, IssuedAt, DictionaryExtensions.AsReadOnly(Data), Properties);
        }

        // New immutable event where data is a copy of this one
        public Event AsImmutable(DateTime? issuedAt = null)
        {
            // Unlike AsReadOnly, Data goes through Clone before it is wrapped read-only. When
            // issuedAt is given it replaces the issue time, while Id stays the same.
            return new Event(Id, Name, ClientId, issuedAt ?? IssuedAt, Data.Clone().AsReadOnly(), Properties);
        }

        // Returns a new event that is guaranteed to be mutable (calling AsWritable again will return the same object)
        public Event AsWritable()
        {
            // Only a plain Dictionary counts as writable; any other IDictionary, including a
            // read-only wrapper, leads to a new event built from Data.Clone() with the same Id.
            if (Data is Dictionary<string, object>) { return this; }
            return new Event(Id, Name, ClientId, IssuedAt, Data.Clone(), Properties);
        }

        // Creates a clone with a new id
        public Event Clone(DateTime? issuedAt = null)
        {
            // Carries the same content under a fresh Guid, and issuedAt optionally overrides the
            // time; because Equals ignores Id, the clone can still equal this event.
            return new Event(Guid.NewGuid(), Name, ClientId, issuedAt ?? IssuedAt, Data.Clone(), Properties);
        }
        
        public bool Equals(Event other)
        {
            if (ReferenceEquals(this, other)) { return true; }
            if (other == null) { return false; }
            // Name is compared ordinally and case-sensitively even though Data keys ignore case.
            // Id, IssuedAt and Properties are not compared, so events that differ only in those
            // fields are equal when their Data matches.
            if (Name != other.Name) { return false; }            
            if (ClientId != other.ClientId) { return false; }
            return Data.IsEqualTo(other.Data);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Event);
        }
        
        public override int GetHashCode()
        {
            // Uses only Name and ClientId, both of which Equals checks, so equal events always
            // share a hash; Data does not affect it.
            unchecked { return (Name.GetHashCode() * 397) ^ ClientId.GetHashCode(); }
        }

        public override string ToString()
        {
            return "Event {Name=" + Name + ", Id=" + Id + "}";
        }
    }
}

/*
 * Keeps a string-keyed table in which every value must fit one value type, chosen by ItemType when
 * the instance is built. ValueTypeInfo.For maps that type to a .NET storage type. Keys compare
 * case-insensitively, so "Size" and "size" reach the same entry. The typed Add, Get and Entry
 * calls check the requested type against the storage type before touching the table, while
 * comparing and copying values is left to the item type's info object. JSON goes through a nested
 * converter that writes ItemType plus an array of Key/Value objects and rebuilds the table from
 * that shape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MiroNor.Common.Annotations;
using MiroNor.Common.Location;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiroNor.Common.Parameters
{
    [DataContract(Namespace = "")]
    [JsonConverter(typeof(DictionaryJsonConverter))]
    [KnownType(typeof(Collection))]
    [KnownType(typeof(Parameter))]
    [KnownType(typeof(LocationInfo))]
    [KnownType(typeof(RecurrenceInfo))]
    [KnownType(typeof(CustomizedReference))]
    [KnownType(typeof(MediaFormat))]
    public sealed class Dictionary : IEnumerable<KeyValuePair<string, object>>, IEquatable<Dictionary>
    {
        [DataMember]
        public ValueTypes ItemType { get; private set; }

        /// <summary>
        /// Cached type info for ItemType. It carries no DataMember, so after deserialization it
        /// starts out null and ItemTypeInfo fills it on first use.
        /// </summary>
        private IValueTypeInfo _itemTypeInfo;

        private IValueTypeInfo ItemTypeInfo => _itemTypeInfo ?? (_itemTypeInfo = ValueTypeInfo.For(ItemType));

        /// <summary>
        /// Used by every member and by the converter. Any rebuild of this table must keep the
        /// ordinal ignore-case comparer, as the copy constructor does, or lookups would become
        /// case-sensitive.
        /// </summary>
        [DataMember]
        private readonly System.Collections.Generic.Dictionary<string, object> _dictionary =
            new System.Collections.Generic.Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public Dictionary(ValueTypes itemType)
        {
            ItemType = itemType;
        }

        /// <summary>
        /// Copies each value through the item type's Clone. ItemType must be assigned first,
        /// because the lambda reads ItemTypeInfo, which is derived from it.
        /// </summary>
        internal Dictionary(Dictionary source)
        {
            ItemType = source.ItemType;
            _dictionary = source._dictionary.ToDictionary(i => i.Key, i => ItemTypeInfo.Clone(i.Value),
                StringComparer.OrdinalIgnoreCase);
        }

        public int Count => _dictionary.Count;

        public bool ContainsKey(string key)
        {
            return _dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Throws InvalidOperationException when TValue is neither the storage type nor derived
        /// from it. Throws ArgumentException from the inner table when the key, ignoring case, is
        /// already present.
        /// </summary>
        public void Add<TValue>(string key, TValue value)
        {
            AssertRequestedTypeIsStorageType(typeof(TValue));
            _dictionary.Add(key, value);
        }

        public void Remove(string key)
        {
            _dictionary.Remove(key);
        }

        public void Clear()
        {
            _dictionary.Clear();
        }

        /// <summary>
        /// Runs the same type check as Add. A missing key throws KeyNotFoundException from the
        /// inner table, whereas the indexer returns null.
        /// </summary>
        public TValue Get<TValue>(string key)
        {
            AssertRequestedTypeIsStorageType(typeof(TValue));
            return (TValue) _dictionary[key];
        }

        /// <summary>
        /// Checks the runtime type of value instead of a generic argument, so value must not be
        /// null, since GetType is called on it. Returns this so calls can be chained, e.g. new
        /// Dictionary(t).Entry("a", x).Entry("b", y).
        /// </summary>
        public Dictionary Entry(string key, object value)
        {
            AssertRequestedTypeIsStorageType(value.GetType());
            _dictionary.Add(key, value);
            return this;
        }

        public object GetValue(string key)
        {
            if (!_dictionary.TryGetValue(key, out object value))
                return null;
            return value;
        }

        public object GetValue(string key, object defaultValue)
        {
            if (!_dictionary.TryGetValue(key, out object value))
                return defaultValue;
            return value;
        }

        /// <summary>
        /// Scans linearly and returns the key of the first entry, in enumeration order, whose value
        /// equals the argument. With no match, FirstOrDefault yields a default pair whose Key is
        /// null, which becomes the empty string.
        /// </summary>
        public string GetKey(object value)
        {
            return _dictionary.FirstOrDefault(kvp => kvp.Value.Equals(value)).Key ?? "";
        }

        public string GetKey(object value, string defaultValue)
        {
            return _dictionary.FirstOrDefault(kvp => kvp.Value.Equals(value)).Key ?? defaultValue;
        }

        public bool ContainsValue(object value)
        {
            return _dictionary.ContainsValue(value);
        }

        [CanBeNull]
        public object this[[NotNull] string key]
        {
            get
            {
                if (!_dictionary.TryGetValue(key, out var value))
                    return null;
                return value;
            }
            // Assigns without the storage-type check that Add and Entry make, and overwrites an
            // existing key instead of throwing.
            set => _dictionary[key] = value;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        /// <summary>
        /// Passes when the storage type is the requested type or a base of it. Example: with
        /// storage type string, requesting object fails, because string is not assignable from
        /// object.
        /// </summary>
        private void AssertRequestedTypeIsStorageType(Type type)
        {
            var valueTypeInfo = ValueTypeInfo.For(ItemType);
            var storageType = valueTypeInfo.StorageType;
            if (!storageType.IsAssignableFrom(type))
                throw new InvalidOperationException("The requested type " + type.Name +
                                                    " is not the actual stored type " + storageType.Name);
        }

        /// <summary>
        /// Equal when ItemType and count match and every key here is found in other, ignoring case,
        /// with a value the item type's AreEqual accepts. Because the counts match and keys are
        /// unique, no extra keys need checking in the other direction.
        /// </summary>
        public bool Equals(Dictionary other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (ItemType != other.ItemType)
                return false;
            if (_dictionary.Count != other._dictionary.Count)
                return false;
            foreach (var kvp in _dictionary)
                if (!other._dictionary.TryGetValue(kvp.Key, out var o) || !ItemTypeInfo.AreEqual(kvp.Value, o))
                    return false;

            return true;
        }

        /// <summary>
        /// Uses only the count and ItemType, which Equals also requires to match, so equal
        /// dictionaries hash alike. Multiplication binds before XOR: 3 entries with ItemType 5 give
        /// 1191 ^ 5 = 1186.
        /// </summary>
        public override int GetHashCode()
        {
            return (_dictionary != null ? _dictionary.Count : 0) * 397 ^ (int) ItemType;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is Dictionary && Equals((Dictionary) obj);
        }

        public override string ToString()
        {
            return $"Dictionary(ItemType:{ItemTypeInfo.Type}, {_dictionary.Count} entries)";
        }

        /// <summary>
        /// Writes {"ItemType": ..., "_dictionary": [{"Key": ..., "Value": ...}, ...]}, handing each
        /// value to the outer serializer, and reads the same shape back.
        /// </summary>
        private class DictionaryJsonConverter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (!(value is Dictionary dictionary))
                    return;
                writer.WriteStartObject();
                writer.WritePropertyName("ItemType");
                writer.WriteValue(dictionary.ItemType);
                writer.WritePropertyName("_dictionary");
                writer.WriteStartArray();
                foreach (var kvp in dictionary._dictionary)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("Key");
                    writer.WriteValue(kvp.Key);
                    writer.WritePropertyName("Value");
                    serializer.Serialize(writer, kvp.Value);
                    writer.WriteEndObject();
                }

                writer.WriteEndArray();
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                JsonSerializer serializer)
            {
                // Property names are matched ignoring case. A missing ItemType or _dictionary
                // property throws JsonException.
                var obj = JObject.Load(reader);
                if (!obj.TryGetValue(nameof(ItemType), StringComparison.OrdinalIgnoreCase, out var item))
                    throw new JsonException("Could not find property with name '" + nameof(ItemType) + "'");
                if (!obj.TryGetValue("_dictionary", StringComparison.OrdinalIgnoreCase, out var dictionaryEntries))
                    throw new JsonException("Could not find property with name '_dictionary'");

                var itemType = item.ToObject<ValueTypes>();
                var arrayEntries = dictionaryEntries.Values<JObject>();
                // Each value is converted to the storage type of the stored item type, not to
                // whatever type the JSON token suggests.
                var type = ValueTypeInfo.For(itemType).StorageType;
                var dictionary = new Dictionary(itemType);
                foreach (var arrayEntry in arrayEntries)
                {
                    if (!arrayEntry.TryGetValue(nameof(DictionaryEntry.Key), StringComparison.OrdinalIgnoreCase,
                            out var key))
                        throw new JsonException("Could not find property with name '" + nameof(DictionaryEntry.Key) +
                                                "'");
                    if (!arrayEntry.TryGetValue(nameof(DictionaryEntry.Value), StringComparison.OrdinalIgnoreCase,
                            out var value))
                        throw new JsonException("Could not find property with name '" + nameof(DictionaryEntry.Value) +
                                                "'");

                    var strKey = key.ToObject<string>();
                    var objValue = value.ToObject(type);
                    // Null values skip Entry, which would call GetType on null. A duplicate key,
                    // compared ignoring case, throws from the inner Add in either branch.
                    if (objValue == null)
                        dictionary._dictionary.Add(strKey, null);
                    else
                        dictionary.Entry(strKey, objValue);
                }

                return dictionary;
            }

            public override bool CanConvert(Type objectType)
            {
                return typeof(Dictionary) == objectType;
            }
        }
    }
}

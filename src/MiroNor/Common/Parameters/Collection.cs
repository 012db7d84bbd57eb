using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MiroNor.Common.Annotations;
using MiroNor.Common.Location;
using MiroNor.Common.Text;

namespace MiroNor.Common.Parameters
{
	/// <summary>
	/// I am a collection of properly encapsulated `object` values. One just declares 
	/// the type of the object there and then one can add/remove objects by being not 
	/// bothered with them being defined as `Collection` on wire. They are handled 
	/// according to the declared type and can be accessed afterwards in a proper way.
	/// </summary>
	[DataContract(Namespace = ""), KnownType(typeof(Dictionary)), KnownType(typeof(Parameter)), KnownType(typeof(LocationInfo)),
	 KnownType(typeof(RecurrenceInfo)), KnownType(typeof(CustomizedReference)), KnownType(typeof(MediaFormat)), JsonConverter(typeof(CollectionJsonConverter))]
	public sealed class Collection : IEnumerable<object>, IEquatable<Collection>, INotifyCollectionChanged
	{
		/// <summary>
		/// Filled on first use from ItemType, which never changes after construction.
		/// </summary>
		private IValueTypeInfo _itemTypeInfo;

		[DataMember]
		public ValueTypes ItemType { get; private set; }
		private IValueTypeInfo ItemTypeInfo => _itemTypeInfo ?? (_itemTypeInfo = ValueTypeInfo.For(ItemType));

		[DataMember]
		private readonly List<object> _items = new List<object>();

		/// <summary>
		/// Gets the number of elements contained in the <see cref="Collection"/>.
		/// </summary>
		/// <returns>
		/// The number of elements contained in the <see cref="Collection"/>.
		/// </returns>
		public int Count => _items.Count;

		/// <summary>
		/// The raised event.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// Initializes a new instance of the `Collection` class.
		/// </summary>
		public Collection(ValueTypes itemType)
		{
			ItemType = itemType;
		}

		internal Collection(Collection source)
		{
			ItemType = source.ItemType;
			// Items are deep-copied through the type info, so the copy shares no mutable item with
			// the source.
			_items = source._items.Select(i => ItemTypeInfo.Clone(i)).ToList();
		}

		/// <summary>
		/// Convenience method. Adds the given value and raises the event.
		/// </summary>
		/// <typeparam name="TValue">Type of value to add. Must be compatible with the declared type.</typeparam>
		[DebuggerStepThrough]
		public void Add<TValue>(TValue item)
		{
			AssertRequestedTypeIsStorageType(typeof(TValue));
			_items.Add(item);
			// The new item is last, so its index is Count - 1.
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, _items.Count - 1));
		}

		/// <summary>
		/// Determines whether an element is in the <see cref="Collection"/>.
		/// </summary>
		/// <returns>
		/// true if item is found in the <see cref="Collection"/>; otherwise, false.
		/// </returns>
		/// <param name="item">The requested object to locate in the <see cref="Collection"/>.</param>
		/// <typeparam name="TValue">Type of item to check. Must be compatible with the declared type.</typeparam>
		[DebuggerStepThrough]
		public bool Contains<TValue>(TValue item)
		{
			AssertRequestedTypeIsStorageType(typeof(TValue));
			return _items.Contains(item);
		}

		/// <summary>
		/// Convenience method. Removes the given value and raises the event.
		/// </summary>
		/// <typeparam name="TValue">Type of value to remove. Must be compatible with the declared type.</typeparam>
		[DebuggerStepThrough]
		public void Remove<TValue>(TValue item)
		{
			AssertRequestedTypeIsStorageType(typeof(TValue));
			// The index is taken before removal; afterwards the item is gone. Only the first
			// occurrence is removed.
			var index = _items.IndexOf(item);
			_items.Remove(item);
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
		}

		/// <summary>
		/// Convenience method. Clears the collection and raises the event.
		/// </summary>
		[DebuggerStepThrough]
		public void Clear()
		{
			_items.Clear();
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		[DebuggerStepThrough]
		public IEnumerable<TValue> Items<TValue>()
		{
			AssertRequestedTypeIsStorageType(typeof(TValue));
			// The type is checked now, but each element is only cast as the sequence is
			// enumerated.
			return _items.Cast<TValue>();
		}

		/// <summary>
		/// Adds the given item to the collection and raises the event.	This method is called to 
		/// add elements when serializing/deserializing a collection to/from XML (WCF).
		/// </summary>
		/// <param name="value">Type of value to add. Must be compatible with the declared type.</param>
		[DebuggerStepThrough]
		public Collection Entry(object value)
		{
			// value.GetType() needs a non-null value, so nulls cannot be added here; ReadJson adds
			// them to _items directly.
			AssertRequestedTypeIsStorageType(value.GetType());
			_items.Add(value);
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value, _items.Count - 1));
			return this;
		}

		/// <summary>
		/// Gets the object at the specified index.
		/// </summary>
		/// <returns>
		/// The object at the specified index.
		/// </returns>
		/// <param name="index">The zero-based index of the object to get.</param>
		[DebuggerStepThrough]
		public object GetValue(int index) => GetValue(index, null);

		/// <summary>
		/// Gets the object at the specified index. If the index is invalid then the default value is returned.
		/// </summary>
		/// <returns>
		/// The object at the specified index.
		/// </returns>
		/// <param name="index">The zero-based index of the object to get.</param>
		[DebuggerStepThrough]
		public object GetValue(int index, object defaultValue)
		{
			// An out-of-range index returns defaultValue instead of throwing.
			if (index < 0 || index >= _items.Count)
			return defaultValue;
			return _items[index];
		}

		/// <summary>
		/// Determines whether an entry containing the specified value is in the <see cref="Collection"/>.
		/// </summary>
		/// <returns>
		/// true if value is found in the <see cref="Collection"/>; otherwise, false.
		/// </returns>
		/// <param name="value">The value to locate in the <see cref="Collection"/>.</param>
		public bool ContainsValue(object value) => _items.Contains(value);

		/// <summary>
		/// Gets the object at the specified index.
		/// </summary>
		/// <value>
		/// The object at the specified index.
		/// </value>
		/// <param name="index">The zero-based index of the object to get.</param>
		public object this[int index] => GetValue(index);

		/// <summary>
		/// Gets the object with the specified name.
		/// </summary>
		/// <value>
		/// The object with the specified name.
		/// </value>
		/// <param name="id">The name of the object to get.</param>
		[CanBeNull]
		public object this[string id]
		{
			get
			{
				// The lookup key depends on ItemType: invariant-culture text, parameter name or
				// XML local name, all case-insensitive. With duplicates, the first match wins.
				switch (ItemType)
				{
					case ValueTypes.MultiLingualText:
						var item = _items.OfType<MultiLingualText>().FirstOrDefault(mlText => mlText[System.Globalization.CultureInfo.InvariantCulture]
							.Equals(id, StringComparison.OrdinalIgnoreCase));
						return item?.Text;

					case ValueTypes.Parameter:
						var parameter = _items.OfType<IParameter>().FirstOrDefault(p => p.Name.Equals(id, StringComparison.OrdinalIgnoreCase));
						return parameter?.Value;

					case ValueTypes.Xml:
						return _items.OfType<XElement>().FirstOrDefault(xml => xml.Name.LocalName.Equals(id, StringComparison.OrdinalIgnoreCase));
				}

				// Other item types fall back to IComparable<string> and need an exact CompareTo
				// match.
				return _items.OfType<IComparable<string>>().FirstOrDefault(cmp => cmp.CompareTo(id) == 0);
			}
		}

		/// <summary>
		/// Returns a `string` that represents the current `Collection`.
		/// </summary>
		/// <returns>
		/// A `string` that represents the current `Collection`.
		/// </returns>
		public override string ToString() => $"Collection(ItemType:{ItemTypeInfo.Type}, {_items.Count} entries)";

#region Helpers

		[DebuggerStepThrough]
		private void AssertRequestedTypeIsStorageType(Type requested)
		{
			var storageType = ValueTypeInfo.For(ItemType).StorageType;
			// IsAssignableFrom accepts the storage type and its subtypes; for example, requesting
			// object when the storage type is string throws.
			if (!storageType.IsAssignableFrom(requested))
				throw new InvalidOperationException("The requested type " + requested.Name + " is not the actual stored type " + storageType.Name);
		}

#endregion

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Collections.IEnumerator"/> that can be used to iterate through the collection.
		/// </returns>
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<object> GetEnumerator() => _items.GetEnumerator();

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <returns>
		/// true if the specified object is equal to the current object; otherwise, false.
		/// </returns>
		/// <param name="obj">The object to compare with the current object. </param>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			return obj is Collection && Equals((Collection)obj);
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <returns>
		/// true if the current object is equal to the other parameter; otherwise, false.
		/// </returns>
		/// <param name="other">An object to compare with this object.</param>
		public bool Equals(Collection other)
		{
			if (ReferenceEquals(null, other))
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// Equality ignores order but respects duplicates. Each item of other uses up one equal
			// item of copy, so [a,a,b] vs [a,b,b] fails because the second b finds no match.
			if (ItemType != other.ItemType || _items.Count != other._items.Count)
				return false;

			// Matches are removed from a copy so _items stays untouched.
			var copy = _items.ToList();

			return other._items.All(otherItem =>
			{
				for (var i = 0; i < copy.Count; i++)
				{
					if (!ItemTypeInfo.AreEqual(copy[i], otherItem))
						continue;

					copy.RemoveAt(i);
					return true;
				}

				return false;
			});
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current object.
		/// </returns>
		public override int GetHashCode()
		{
			unchecked
			{
				// The hash uses only count and type, which equal collections always share whatever
				// their order.
				return ((_items != null ? _items.Count : 0) * 397) ^ (int)ItemType;
			}
		}

		[UsedImplicitly]
		private class CollectionJsonConverter : JsonConverter
		{
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				var collection = value as Collection;
				if (collection == null)
					return;

				// Written as {"ItemType": ..., "_items": [...]}; ReadJson expects exactly these
				// two properties.
				writer.WriteStartObject();
				writer.WritePropertyName("ItemType");
				writer.WriteValue(collection.ItemType);
				writer.WritePropertyName("_items");
				writer.WriteStartArray();
				foreach (var item in collection._items)
					serializer.Serialize(writer, item);
				writer.WriteEndArray();
				writer.WriteEndObject();
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				var jObject = JObject.Load(reader);
				// Property names are matched case-insensitively; if either is missing, ReadJson
				// throws.
				if (!jObject.TryGetValue("ItemType", StringComparison.OrdinalIgnoreCase, out var typeProperty))
					throw new JsonException("Could not find property with name 'ItemType'");
				if (!jObject.TryGetValue("_items", StringComparison.OrdinalIgnoreCase, out var itemsProperty))
					throw new JsonException("Could not find property with name '_items'");
				var itemType = typeProperty.ToObject<ValueTypes>();
				var items = itemsProperty.Values<JToken>();
				var storageType = ValueTypeInfo.For(itemType).StorageType;

				var collection = new Collection(itemType);
				foreach (var item in items)
				{
					// Each item is converted to the storage type of the declared ItemType. Nulls
					// bypass Entry because Entry needs a value to check.
					var value = item.ToObject(storageType);
					if (value == null)
						collection._items.Add(null);
					else
						collection.Entry(value);
				}
				return collection;
			}

			public override bool CanConvert(Type objectType) => typeof(Collection) == objectType;
		}
	}
}

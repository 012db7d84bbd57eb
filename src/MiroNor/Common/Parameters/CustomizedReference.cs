using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Location;
using MiroNor.Common.Text;

namespace MiroNor.Common.Parameters
{
	/// <summary>
	/// Customizes some of the given value of <see cref="TypedValue{TStorage}">Typed</see> value
	/// of object either by overriding its default behavior or adding more context specific facts.
	/// </summary>
	[DataContract(Namespace = ""), JsonConverter(typeof(CustomizedReferenceJsonConverter))]
	[KnownType(typeof(char)), KnownType(typeof(decimal)), KnownType(typeof(bool)), KnownType(typeof(int)), KnownType(typeof(long)),
	 KnownType(typeof(byte[])), KnownType(typeof(Guid)), KnownType(typeof(string)), KnownType(typeof(TimeSpan)), 
	 KnownType(typeof(DateTime)), KnownType(typeof(XElement)), KnownType(typeof(Dictionary)), KnownType(typeof(Collection)), KnownType(typeof(LocationInfo)), KnownType(typeof(RecurrenceInfo)), KnownType(typeof(Uri)),
	 KnownType(typeof(Parameter)), KnownType(typeof(Parameter<char>)), 
	 KnownType(typeof(Parameter<decimal>)), KnownType(typeof(Parameter<bool>)), KnownType(typeof(Parameter<int>)), KnownType(typeof(Parameter<long>)),
	 KnownType(typeof(Parameter<byte[]>)), KnownType(typeof(Parameter<Guid>)), KnownType(typeof(Parameter<string>)), KnownType(typeof(Parameter<TimeSpan>)), 
	 KnownType(typeof(Parameter<DateTime>)), KnownType(typeof(Parameter<XElement>)), KnownType(typeof(Parameter<Dictionary>)), KnownType(typeof(Parameter<Collection>)), KnownType(typeof(Parameter<LocationInfo>)), KnownType(typeof(Parameter<RecurrenceInfo>)), KnownType(typeof(Parameter<Uri>)), KnownType(typeof(Parameter<CustomizedReference>))
	]
	public sealed class CustomizedReference : IEquatable<CustomizedReference>, IEnumerable<KeyValuePair<string, object>>, IEnumerable, ICloneable
	{
		/// <summary>
		/// Private but marked as a data member, so it is part of the data-contract form. The JSON
		/// converter writes it as the "Parameters" array.
		/// </summary>
		[DataMember]
		private Collection Parameters { get; set; } = new Collection(ValueTypes.Parameter);

		/// <summary>
		/// The typed reference value of object.
		/// </summary>
		[DataMember]
		public TypedValue<Guid> Reference { get; private set; }

		/// <summary>
		/// Initialize a new instance of `CustomizedReference` type of given <paramref name="referenceType"/> type.
		/// </summary>
		/// <param name="referenceType">Type of reference value. Must be a value reference type where the stored actual type is guid.</param>
		/// <code>
		/// var reference = new CustomizedReference(MiroNor.Common.Parameters.ValueTypes.Location);
		/// reference.SetParameter("code", "Tallinn");
		/// reference.SetParameter("countryCode", "ee");
		/// </code>
		public CustomizedReference(ValueTypes referenceType)
			: this(TypedValue.New(referenceType, Guid.Empty))
		{
		}

		/// <summary>
		/// Initialize a new instance of `CustomizedReference` type of given <paramref name="reference"/> typed value.
		/// </summary>
		/// <param name="reference">Typed value of object. Must be a value reference type where the stored actual type is guid.</param>
		public CustomizedReference([NotNull] ITypedValue<Guid> reference)
			: this(reference, null)
		{
		}

		/// <summary>
		/// Initialize a new instance of `CustomizedReference` type of given <paramref name="reference"/> typed value and <paramref name="parameters"/>.
		/// </summary>
		/// <param name="reference">The reference (id) and it's associated type.</param>
		private CustomizedReference([NotNull] ITypedValue<Guid> reference, [CanBeNull] IEnumerable<Parameter> parameters)
		{
			reference = reference ?? throw new ArgumentNullException(nameof(reference));

			// A TypedValue<Guid> is kept as the same instance, not rebuilt. Other
			// ITypedValue<Guid> implementations are converted into one.
			if (reference is TypedValue<Guid> tref)
				Reference = tref;
			else
				Reference = TypedValue.New(reference.Type, reference.Value);

			// These parameters bypass Add, so the duplicate-name check is skipped. Callers must
			// pass parameters whose names are already unique.
			parameters?.ForEach(p => Parameters.Add(p));
		}

		/// <summary>
		/// Gets the number of elements contained in the customized reference.
		/// </summary>
		/// <returns>
		/// The number of elements contained in the customized reference.
		/// </returns>
		public int Count => Parameters.Count;

		/// <summary>
		/// Adds an element with the provided key and value as a new <see cref="Parameter"/> instance
		/// to the customized reference.
		/// </summary>
		/// <param name="key">The key of the element to add. This is used to identify parameter and
		/// is unique within the customized reference.</param>
		/// <param name="value">The value of the element to add. Must be of immutable type (<see cref="ValueTypes">see</see> possible options)
		/// otherwise it is treated as `object` type, which affects its serialization.</param>
		public void Add<TValue>([NotNull] string key, [NotNull] TValue value)
		{
			// The value type comes from the static TValue, not the runtime type: Add<object>("k",
			// 5) is typed as for object, not int.
			key = key ?? throw new ArgumentNullException(nameof(key));

			// Throws InvalidOperationException when a parameter with the same name exists,
			// compared case-insensitively.
			Add(NewParameter(key, value));
		}

		/// <summary>
		/// Returns true when parameter with given key exists in the element.
		/// </summary>
		/// <param name="key">Name of parameter, case insensitive</param>
		/// <returns>True when parameter was found.</returns>
		public bool HasParameter(string key) => Parameters.OfType<Parameter>().Any(p => string.Equals(p.Name, key, StringComparison.InvariantCultureIgnoreCase));

		/// <summary>
		/// Sets element's parameter by given key. When element has parameter with a given key then it is replaced otherwise new one is added.
		/// </summary>
		/// <param name="key">Name of parameter, must be unique within element, case insensitive.</param>
		/// <param name="value">Parameter value, must be of immutable type, checked by value type detection.</param>
		/// <code>
		/// reference.SetParameter("code", "Tallinn");
		/// reference.SetParameter("countryCode", "ee");
		/// </code>
		/// <returns>`this` parameter for fluent method calling syntax.</returns>
		public CustomizedReference SetParameter(string key, object value)
		{
			// Removing first makes a null value act as a removal. The stored name takes the casing
			// of this key: setting "code" over "Code" leaves "code".
			RemoveParameter(key);
			if (value == null) 
				return this;

			// Detected from the runtime type, unlike Add<TValue>, so an int passed here as object
			// is typed as for int.
			var valueType = ValueTypeInfo.TypeFor(value.GetType());
			Parameters.Add(NewParameter(key, value, valueType));
			return this;
		}

		/// <summary>
		/// Sets parameter value of given <paramref name="key"/> when, and only when, parameter value is not null otherwise nothing is being done.
		/// </summary>
		/// <param name="key">Name of parameter, case insensitive.</param>
		/// <param name="value">Value of parameter.</param>
		/// <param name="valueType">Value type of parameter.</param>
		/// <code>
		/// reference.SetParameter("reservationDate", DateTime.Now, ValueTypes.DateTime);
		/// </code>
		/// <returns>`this` parameter for fluent method calling syntax.</returns>
		public CustomizedReference SetParameter(string key, object value, ValueTypes valueType)
		{
			// valueType is taken as given and is not checked against the value.
			RemoveParameter(key);
			if (value == null) 
				return this;

			Parameters.Add(NewParameter(key, value, valueType));
			return this;
		}

		/// <summary>
		/// Gets parameters keys valid within object.
		/// </summary>
		public string[] GetParameters() => Parameters.OfType<Parameter>().Select(p => p.Name).ToArray();

		/// <summary>
		/// Gets the parameter by the given key within element.
		/// </summary>
		/// <param name="key">Parameter key, case insensitive.</param>
		/// <code>
		/// var x = reference.GetParameter("reservationDate");
		/// </code>
		/// <returns>Value object.</returns>
		/// <exception cref="KeyNotFoundException">When parameter with a given key is not found.</exception>
		public object GetParameter(string key)
		{
			if (!TryGetParameter(key, out var parameter))
				throw new KeyNotFoundException();
			return parameter.Value;
		}

		/// <summary>
		/// Gets the parameter by the given key within element.
		/// </summary>
		/// <param name="key">Parameter key, case insensitive.</param>
		/// <param name="defaultValue">Value that is returned when there is no parameter with a given key.</param>
		/// <code>
		/// var dt = reference.GetParameter("reservationDate", DateTime.Now);
		/// </code>
		/// <returns>Value object.</returns>
		public object GetParameter(string key, object defaultValue)
		{
			return TryGetParameter(key, out var parameter) ? parameter.Value : defaultValue;
		}

		/// <summary>
		/// Removes parameter by the given key and returns the updated object for fluent method calling syntax.
		/// </summary>
		/// <param name="key">Parameter key, case insensitive.</param>
		public CustomizedReference RemoveParameter(string key)
		{
			// Add and SetParameter keep names unique, so removing the first match removes the
			// parameter.
			if (TryGetParameter(key, out var parameter))
				Parameters.Remove(parameter);
			return this;
		}

		/// <summary>
		/// Removes all parameters.
		/// </summary>
		/// <returns>`this` parameter for fluent method calling syntax.</returns>
		public CustomizedReference ClearParameters()
		{
			Parameters.Clear();
			return this;
		}

		/// <summary>
		/// Gets the parameter by the given key within element.
		/// </summary>
		/// <param name="key">Parameter key, case insensitive.</param>
		/// <code>
		/// var x = reference.GetValue("reservationDate");
		/// </code>
		/// <returns>Value of type requested.</returns>
		/// <exception cref="KeyNotFoundException">When parameter with a given key is not found.</exception>
		/// <exception cref="InvalidOperationException">When parameter value could not be cast to `TValue` type.</exception>
		public TValue GetValue<TValue>(string key)
		{
			if (!TryGetParameter(key, out var parameter))
				throw new KeyNotFoundException();
			// This is an unboxing cast with no conversion. An int stored under a key and read as
			// long fails and surfaces as InvalidOperationException.
			try
			{
				return (TValue)parameter.Value;
			}
			catch (InvalidCastException)
			{
				throw new InvalidOperationException($"The found value is not of `{typeof(TValue)}` type.");
			}
		}

		/// <summary>
		/// Gets the parameter by the given key within element.
		/// </summary>
		/// <param name="key">Parameter key, case insensitive.</param>
		/// <param name="value">Value of type requested or <code>default(T)</code> when parameter is not found.</param>
		/// <code>
		/// if (reference.TryGetValue("reservationDate", out DateTime x))
		///		Say($"Value: {x}");
		/// </code>
		/// <returns>
		/// True when value was obtained, otherwise false.
		/// </returns>
		public bool TryGetValue<TValue>(string key, out TValue value)
		{
			value = default(TValue);
			if (!TryGetParameter(key, out var parameter))
				return false;

			// Same exact-type rule as GetValue. A mismatch returns false and leaves value at its
			// default.
			try
			{
				value = (TValue)parameter.Value;
				return true;
			}
			catch (InvalidCastException)
			{
				return false;
			}
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <returns>
		/// true if the current object is equal to the other parameter; otherwise, false.
		/// </returns>
		/// <param name="other">An object to compare with this object.</param>
		public bool Equals(CustomizedReference other)
		{
			if (ReferenceEquals(null, other))
				return false;
			if (ReferenceEquals(this, other))
				return true;

			return Equals(Reference, other.Reference) && Equals(Parameters, other.Parameters);
		}

		/// <summary>
		/// Gets an enumerator for all parameters contained within element.
		/// </summary>
		/// <returns>
		/// An enumerator that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => Parameters.OfType<Parameter>().Select(p => KeyValuePair.New(p.Name, p.Value)).GetEnumerator();

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <returns>
		/// true if the specified object is equal to the current object; otherwise, false.
		/// </returns>
		/// <param name="obj">The object to compare with the current object. </param>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			var other = obj as CustomizedReference;
			return other != null && Equals(other);
		}

		/// <summary>
		/// Serves as a hash function for type.
		/// </summary>
		/// <returns>
		/// A hash code for the current object.
		/// </returns>
		public override int GetHashCode()
		{
			unchecked
			{
				// Multiplying by 397 spreads the reference hash before it is combined with the
				// parameters hash.
				return ((Reference != null ? Reference.GetHashCode() : 0) * 397) ^ (Parameters != null ? Parameters.GetHashCode() : 0);
			}
		}

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>
		/// A new object that is a copy of this instance.
		/// </returns>
		public object Clone()
		{
			// The reference is rebuilt, so the clone shares no TypedValue instance with this one.
			// Each parameter goes through the item type's Clone, and results that are not
			// Parameter are dropped.
			var parameterInfo = ValueTypeInfo.For(Parameters.ItemType);
			return new CustomizedReference(TypedValue.New(Reference.Type, Reference.Value),
				Parameters.Select(parameterInfo.Clone).OfType<Parameter>().ToList());
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			var builder = new StringBuilder();
			// With two parameters this gives e.g.
			// "CustomizedReference(Location,<guid>,2)=>code=Tallinn; countryCode=ee; ", with the
			// trailing separator kept.
			builder.Append("CustomizedReference(").Append(Reference.Type).Append(',').Append(Reference.Value).Append(',').Append(Count).Append(")");

			if (Count > 0)
			{
				builder.Append("=>");
				foreach (var pair in this)
				{
					builder.Append(pair.Key);
					builder.Append('=');
					builder.Append(pair.Value);
					builder.Append("; ");
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
		/// </returns>
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

#region Helpers

		[DebuggerStepThrough]
		private bool TryGetParameter(string key, out Parameter parameter)
		{
			// Keys match with an invariant-culture, ignore-case comparison, the same rule
			// HasParameter uses.
			parameter = Parameters.OfType<Parameter>().FirstOrDefault(p => string.Equals(p.Name, key, StringComparison.InvariantCultureIgnoreCase));
			return parameter != null;
		}

		[DebuggerStepThrough]
		private void Add([NotNull] Parameter parameter)
		{
			// A null parameter and a null name both raise ArgumentNullException.
			var name = parameter?.Name ?? throw new ArgumentNullException(nameof(parameter));
			if (HasParameter(name))
				throw new InvalidOperationException("Parameter with same name already exists");
			Parameters.Add(parameter);
		}

		[DebuggerStepThrough]
		private Parameter NewParameter<TValue>(string key, TValue value) => Parameter.New(ValueTypeInfo.TypeFor(typeof(TValue)), key, value);

		[DebuggerStepThrough]
		private Parameter NewParameter(string key, object value, ValueTypes valueType) => Parameter.New(valueType, key, value);

#endregion

		[UsedImplicitly]
		private class CustomizedReferenceJsonConverter : JsonConverter
		{
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				// Without a DefaultContractResolver the names are written as given. With one, its
				// naming strategy applies, e.g. camel case writes "reference".
				var contractResolver = serializer.ContractResolver as DefaultContractResolver;

				string PropertyName(string propertyName) => contractResolver?.GetResolvedPropertyName(propertyName) ?? propertyName;

				var custRef = value as CustomizedReference;
				if (custRef == null)
					return;

				writer.WriteStartObject();
				writer.WritePropertyName(PropertyName("Reference"));
				serializer.Serialize(writer, custRef.Reference);
				writer.WritePropertyName(PropertyName("Parameters"));
				writer.WriteStartArray();
				foreach (var p in custRef.Parameters.OfType<Parameter>())
				{
					// Each parameter is serialized as a TypedValue into a token, then its name is
					// added as a "Key" property. Each array element is the typed value's object
					// plus "Key". The cast requires the TypedValue to serialize as a JSON object.
					using (var localWriter = new JTokenWriter())
					{
						serializer.Serialize(localWriter, TypedValue.ForValue(p.Value, p.Type));
						((JObject) localWriter.Token).Add(PropertyName("Key"), p.Name);
						using (var reader = localWriter.Token.CreateReader())
							writer.WriteToken(reader);
					}
				}
				writer.WriteEndArray();
				writer.WriteEndObject();
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.Null)
					return null;

				var jObject = JObject.Load(reader);

				// Lookup ignores case, so names written under a naming strategy such as camel case
				// read back.
				if (!jObject.TryGetValue("Reference", StringComparison.OrdinalIgnoreCase, out var referenceProperty))
					throw new JsonException("Could not find property with name 'Reference'");
				if (!jObject.TryGetValue("Parameters", StringComparison.OrdinalIgnoreCase, out var parametersProperty))
					throw new JsonException("Could not find property with name 'Parameters'");

				var reference = referenceProperty.ToObject<TypedValue<Guid>>();
				var parameters = parametersProperty.Values<JToken>();

				// Parameters go through Add, so a duplicate key in the JSON throws
				// InvalidOperationException.
				var result = new CustomizedReference(reference);

				foreach (var parameter in parameters)
				{
					// The same object also carries the extra "Key" property next to the
					// typed-value fields.
					var tv = parameter.ToObject<TypedValue>();
					var key = ((JObject) parameter).GetValue("Key", StringComparison.InvariantCultureIgnoreCase).Value<string>();
					result.Add(Parameter.New(tv.Type, key, tv.Value));
				}

				return result;
			}

			public override bool CanConvert(Type objectType)
			{
				// Matches only the exact type.
				return typeof(CustomizedReference) == objectType;
			}
		}
	}
}

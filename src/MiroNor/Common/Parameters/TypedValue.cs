/*
 * Base of a value tagged with a ValueTypes code. Its concrete form is TypedValue<T>, closed over
 * the storage type that ValueTypeInfo reports for that code. Factory methods build that generic
 * type by reflection and assign through ObjectValue, which converts into T. Values serialize
 * through ValueTypeInfo's DataContract JSON or XML serializers, and deserialization first routes
 * input through namespace and type-name remapping wrappers. AfterDeserialize then restores
 * TypeInfo and re-parses collection or dictionary items, while a nested Newtonsoft converter
 * handles Json.NET with its own {_type, Value} shape.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using MiroNor.Common.Collections;
using MiroNor.Common.Extensions;
using MiroNor.Common.Text;
using MiroNor.Common.Utils;
using MiroNor.Common.Utils.Json;
using MiroNor.Common.Utils.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiroNor.Common.Parameters
{
	[DataContract(Namespace = "")]
	[KnownType(typeof(ReadOnlyDictionary< string, object >))]
	[KnownType(typeof(System.Collections.Generic.Dictionary< string, object >))]
	[KnownType(typeof(TypedValue))]
	[KnownType(typeof(TypedValue< char >))]
	[KnownType(typeof(TypedValue< decimal >))]
	[KnownType(typeof(TypedValue< bool >))]
	[KnownType(typeof(TypedValue< int >))]
	[KnownType(typeof(TypedValue< long >))]
	[KnownType(typeof(TypedValue< byte[] >))]
	[KnownType(typeof(TypedValue< Guid >))]
	[KnownType(typeof(TypedValue< string >))]
	[KnownType(typeof(TypedValue< TimeSpan >))]
	[KnownType(typeof(TypedValue< DateTime >))]
	[KnownType(typeof(TypedValue< XElement >))]
	[KnownType(typeof(TypedValue< Dictionary >))]
	[KnownType(typeof(TypedValue< Collection >))]
	[KnownType(typeof(TypedValue< Parameter >))]
	[KnownType(typeof(TypedValue< CustomizedReference >))]
	[KnownType(typeof(TypedValue< Location.LocationInfo >))]
	[KnownType(typeof(TypedValue< RecurrenceInfo >))]
	[KnownType(typeof(TypedValue<Uri>))]
	[KnownType(typeof(TypedValue<MediaFormat>))]
	[JsonConverter(typeof(TypedValue.TypedValueJsonConverter))]
	public abstract class TypedValue : IMutableTypedValue
	{
		#region Fields

		/// <summary>
		/// Supplies comparison, parsing and cloning behaviour. It is not a DataMember, so it is
		/// null after DataContract deserialization until AfterDeserialize rebuilds it from _type.
		/// </summary>
		protected IValueTypeInfo TypeInfo;

		/// <summary>
		/// Persisted copy of TypeInfo.Type. Equals, GetHashCode and the serialization callbacks
		/// read this field, while the Type property reads TypeInfo.
		/// </summary>
		[DataMember]
		private readonly ValueTypes _type;
		#endregion Fields
		#region Construction

		internal abstract object ObjectValue { get; set; }
		public abstract ITypedValueImpl Clone();

		internal TypedValue(IValueTypeInfo typeInfo)
		{
			TypeInfo = typeInfo ?? throw new ArgumentNullException("typeInfo");
			_type = typeInfo.Type;
		}

		public object Value
		{
			get { return ObjectValue; }
			set { ObjectValue = value; }
		}

		public ValueTypes Type
		{
			get { return TypeInfo.Type; }
		}

		public static TypedValue New(ValueTypes type)
		{
			var typeInfo = ValueTypeInfo.For(type);
			// Closes TypedValue<> over the code's storage type and invokes its internal (typeInfo)
			// constructor, which is why NonPublic binding is needed.
			var genericTypeDef = typeof(TypedValue<>).MakeGenericType(typeInfo.StorageType);
			var constructorInfo = genericTypeDef.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IValueTypeInfo) }, null);
			return (TypedValue)constructorInfo.Invoke(new object[] { typeInfo });
		}

		public static TypedValue<T> New<T>(ValueTypes type, T value = default(T))
		{
			var tv = (TypedValue<T>)New(type);
			tv.Value = value;
			return tv;
		}

		[Obsolete("Use New<T>(type, value) instead. For some reason someone added a useless name parameter, but I guess someone is using it by now.")]
		public static TypedValue<T> New<T>(ValueTypes type, string name, T value = default(T))
		{
			var tv = (TypedValue<T>)New(type);
			tv.Value = value;
			return tv;
		}

		public static TypedValue Parse(ValueTypes type, string value)
		{
			var valueTypeInfo = ValueTypeInfo.For(type);
			var obj = valueTypeInfo.Parse(value);
			var typedValue = New(type);
			typedValue.Value = obj;
			return typedValue;
		}

		public static TypedValue ForValue(object value)
		{
			// The code is inferred from the runtime type, so value must be non-null.
			var typeFor = ValueTypeInfo.TypeFor(value.GetType());
			return ForValue(value, typeFor);
		}

		public static TypedValue ForValue(object value, ValueTypes type)
		{
			var parameterWithType = TypedValue.New(type);
			// StorageValueFor maps the input to its storage form; ObjectValue then casts it, or
			// converts it with Convert.ChangeType, to T.
			parameterWithType.Value = ValueTypeInfo.StorageValueFor(value);
			return parameterWithType;
		}

		public override string ToString()
		{
			return Value?.ToString() ?? "";
		}
		#endregion Construction

		/// <summary>
		/// Reference checks come first. The same value reference (including both null) is equal,
		/// while a null other value or a different code is not; the remaining cases go to
		/// TypeInfo.AreEqual.
		/// </summary>
		public bool Equals(ITypedValue other)
		{
			if (ReferenceEquals(null, other))
				return false;
			if (ReferenceEquals(this, other))
				return true;
			if (Value == other.Value)
				return true;
			if (other.Value == null)
				return false;
			if (_type != other.Type)
				return false;
			return TypeInfo.AreEqual(Value, other.Value);
		}

		
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			return Equals(obj as ITypedValue);
		}

		public override int GetHashCode()
		{
			var result = (int)_type;
			if (Value != null)
				result = (result * 397) ^ Value.GetHashCode();
			return result;
		}

		/// <summary>
		/// With no output given, a MemoryStream is created and rewound so the caller can read it at
		/// once. A supplied stream is left positioned after the written JSON. The caller owns the
		/// returned stream.
		/// </summary>
		public Stream Serialize(Stream output = null)
		{
			var target = output ?? new MemoryStream();
			ValueTypeInfo.CreateJsonSerializer().WriteObject(target, this);
			if (output == null)
				target.Seek(0, SeekOrigin.Begin);
			return target;
		}
		
		public void Serialize(XmlWriter writer)
		{
			ValueTypeInfo.CreateXmlSerializer().WriteObject(writer, this);
		}

		public string SerializeToString(bool useJson = true)
		{
			string result;
			if (useJson)
			{
				using (var reader = new StreamReader(this.Serialize()))
					result = reader.ReadToEnd();
			}
			else
			{
				var stringBuilder = new StringBuilder();
				var xmlWriter = XmlWriter.Create(stringBuilder);
				Serialize(xmlWriter);
				// Flush pushes buffered output into the StringBuilder before it is read.
				xmlWriter.Flush();
				return stringBuilder.ToString();
			}

			return result;
		}

		/// <summary>
		/// Namespaces remapped to empty while deserializing, so payloads that carry them bind to
		/// contracts declared with Namespace = "".
		/// </summary>
		internal static KeyValuePair<string, string>[] NamespaceMappings = new[]
		{
			new KeyValuePair<string, string>("MiroNor.Parameters", ""),
			new KeyValuePair<string, string>("MiroNor.Location", ""),
			new KeyValuePair<string, string>("MiroNor.Timing", ""),
			new KeyValuePair<string, string>("http://schemas.datacontract.org/2004/07/MiroNor.Common.Collections", ""),
			new KeyValuePair<string, string>("http://schemas.datacontract.org/2004/07/MiroNor.Common.Configuration", ""),
			new KeyValuePair<string, string>("http://schemas.datacontract.org/2004/07/MiroNor.Common.Event", ""),
			new KeyValuePair<string, string>("http://schemas.datacontract.org/2004/07/MiroNor.Common.Event.WebSocket", ""),
			new KeyValuePair<string, string>("http://schemas.datacontract.org/2004/07/MiroNor.Common.Log", ""),
			new KeyValuePair<string, string>("http://schemas.datacontract.org/2004/07/MiroNor.Common.Net.WebSocket", ""),
			new KeyValuePair<string, string>("http://schemas.datacontract.org/2004/07/MiroNor.Common.Text", ""),
			new KeyValuePair<string, string>("http://schemas.datacontract.org/2004/07/MiroNor.Common", ""),
			new KeyValuePair<string, string>("http://schemas.datacontract.org/2004/07/MiroNor.vUI.Models", ""),
		};

		/// <summary>
		/// Pairs TypedValue and Parameter with the GenericTypedValueOf and GenericParameterOf
		/// contract names used during type-name rewriting. TypedValue&lt;T&gt; declares the first
		/// of these as its DataContract name.
		/// </summary>
		internal static SerializationHashRemover TypeMapper = new SerializationHashRemover(
			new KeyValuePair<string, string>("TypedValue", "GenericTypedValueOf"),
			new KeyValuePair<string, string>("Parameter", "GenericParameterOf")
		);

		public static TypedValue Deserialize(Stream input)
		{
			var serializer = ValueTypeInfo.CreateJsonSerializer();
			// Input is wrapped so namespaces and type names are remapped before the serializer
			// sees them. The XML overload does the same with a reader.
			input = new NsRemappingJsonStream(input, NamespaceMappings, TypeMapper.ProcessType);
			return (TypedValue)serializer.ReadObject(input);
		}
		public static TypedValue Deserialize(XmlReader reader)
		{
			var serializer = ValueTypeInfo.CreateXmlSerializer();
			reader = new NsRemappingXmlReader(reader, NamespaceMappings, TypeMapper.ProcessType);
			return (TypedValue)serializer.ReadObject(reader);
		}

		public static TypedValue DeserializeFromString(string serialized, bool useJson = true)
		{
			if (useJson)
			{
				using (var stream = new MemoryStream())
				using (var textStream = new StreamWriter(stream))
				{
					// The text is written to memory, flushed and rewound; without the rewind the
					// serializer would start reading at the end.
					textStream.Write(serialized);
					textStream.Flush();
					stream.Position = 0;
					return Deserialize(stream);
				}
			}
			using (var stringReader = new StringReader(serialized))
			using (var xmlReader = XmlReader.Create(stringReader))
			{
				return Deserialize(xmlReader);
			}
		}

		[OnSerializing]
		void BeforeSerialize(StreamingContext context)
		{
			// Undefined and codes of 65500 or more are refused before anything is written, so the
			// whole Serialize call throws NotSupportedException.
			if (_type == ValueTypes.Undefined || (int)_type >= 65500)
				throw new NotSupportedException($"This parameter type is not supported for serialization: {_type}");
		}
		
		[OnDeserialized]
		void AfterDeserialize(StreamingContext context)
		{
			// DataContract deserialization does not run constructors, so TypeInfo is rebuilt here
			// from the persisted code before any other step.
			TypeInfo = ValueTypeInfo.For(_type);
			if (Value == null)
				return;

			// multi value types: make sure we have actual content, not just the storage type
			if (_type == ValueTypes.Collection)
			{
				var collection = (Collection)Value;
				var itemTypeInfo = ValueTypeInfo.For(collection.ItemType);
				// Only the first item is inspected. If it is not already the item type's storage
				// type, such as a string, every item is re-parsed from its ToString text, with
				// null parsed as empty text. Empty collections are kept as they are.
				if (collection.Count > 0 && !itemTypeInfo.StorageType.IsAssignableFrom(collection[0].GetType()))
				{
					var convertedCollection = new Collection(itemTypeInfo.Type);
					foreach (var item in collection)
						convertedCollection.Entry(itemTypeInfo.Parse(item?.ToString() ?? ""));
					Value = convertedCollection;
				}
			}
			else if (_type == ValueTypes.Dictionary)
			{
				var dict = (Dictionary)Value;
				var itemTypeInfo = ValueTypeInfo.For(dict.ItemType);
				if (dict.Count > 0)
				{
					// As for collections, the first entry's value decides. Keys are kept and each
					// value is re-parsed from its text.
					var valueType = dict.First().Value.GetType();
					if (!itemTypeInfo.StorageType.IsAssignableFrom(valueType))
					{
						var convertedDict = new Dictionary(itemTypeInfo.Type);
						foreach (var item in dict)
						{
							convertedDict.Entry(item.Key, itemTypeInfo.Parse(item.Value?.ToString() ?? ""));
						}
						Value = convertedDict;
					}
				}
			}
		}

		#region IMutableValueWrapper implementation

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion IMutableValueWrapper implementation

		/// <summary>
		/// Json.NET converter bound by the JsonConverter attribute. It writes an object with _type
		/// and Value, and reads that shape back into the matching TypedValue&lt;T&gt;.
		/// </summary>
		private class TypedValueJsonConverter : JsonConverter
		{
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				if(!(value is TypedValue typedValue))
					return;
				// When the serializer uses a DefaultContractResolver, its naming rules, such as
				// camel casing, apply to the two property names. Otherwise the names are written
				// as they are.
				var contractResolver = serializer.ContractResolver as Newtonsoft.Json.Serialization.DefaultContractResolver;

				string ApplyNameToPropertyName(string propertyName)
				{
					return contractResolver?.GetResolvedPropertyName(propertyName) ?? propertyName;
				}

				writer.WriteStartObject();
				writer.WritePropertyName(ApplyNameToPropertyName("_type"));
				serializer.Serialize(writer, typedValue.Type);
				writer.WritePropertyName(ApplyNameToPropertyName("Value"));

				value = typedValue.Value;
				// MultiLingualText is stored as an XElement but written as a MultiLingualText
				// object. Xml is written as unformatted markup text, with a null value written as
				// an empty root element.
				if (typedValue.Type == ValueTypes.MultiLingualText)
				{
					value = typedValue.Value != null ? MultiLingualText.FromXml((XElement) typedValue.Value) : null;
				}
				else if (typedValue.Type == ValueTypes.Xml)
				{
					value = ((XElement) typedValue.Value ?? new XElement("root")).ToString(SaveOptions.DisableFormatting);
				}
				
				serializer.Serialize(writer, value);
				writer.WriteEndObject();
			}
			
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.Null)
					return null;

				var jObject = JObject.Load(reader);
				// _type is looked up ignoring case; if it is missing, JsonException is thrown.
				if (!jObject.TryGetValue("_type", StringComparison.OrdinalIgnoreCase, out JToken typeProp))
					throw new JsonException("Could not find property with name '_type'");

				var type = typeProp.ToObject<ValueTypes>();
				var metadataDefinitionType = typeof(TypedValueMetadata<>).MakeGenericType(ValueTypeInfo.For(type).StorageType);
				object metadataObj;
				if (type == ValueTypes.MultiLingualText)
				{
					// Value is expected as an array of objects. Each gives its first property's
					// value as the language key and its last property's value as the text. A
					// missing Value falls back to plain deserialization.
					var dict = jObject.GetValue(nameof(TypedValueMetadata<bool>.Value), StringComparison.InvariantCultureIgnoreCase)
						?.Select(translation => new KeyValuePair<string, string>(translation[((JProperty)translation.First).Name].ToString(), translation[((JProperty)translation.Last).Name].ToString())).ToDictionary();
					metadataObj = dict != null ?
						new TypedValueMetadata<XElement>
						{
							Type = ValueTypes.MultiLingualText,
							Value = new MultiLingualText(dict).ToXml("mlText")
						} :
						JsonConvert.DeserializeObject(jObject.ToString(), metadataDefinitionType);
				}
				else if (type == ValueTypes.BinaryAudio)
				{
					// When Value is a token without properties, such as a bare string or {}, an
					// empty BinaryAudio is used. A missing Value, or a null Content either way,
					// falls back to plain deserialization into the metadata type.
					var audio = (jObject.GetValue(nameof(TypedValueMetadata<bool>.Value), StringComparison.InvariantCultureIgnoreCase)?.Any(jt => jt is JProperty) == false ?
						new BinaryAudio() :
						jObject.GetValue(nameof(TypedValueMetadata<bool>.Value), StringComparison.InvariantCultureIgnoreCase)?.ToObject<BinaryAudio>());
					metadataObj = audio?.Content == null ?
						JsonConvert.DeserializeObject(jObject.ToString(), metadataDefinitionType) :
						new TypedValueMetadata<byte[]>
						{
							Type = ValueTypes.BinaryAudio,
							Value = audio.Content
						};
				}
				else if (type == ValueTypes.Xml)
				{
					var xmlValueToken = jObject.GetValue(nameof(TypedValueMetadata<XElement>.Value), StringComparison.InvariantCultureIgnoreCase);
					// An object token is deserialized directly. A string is parsed as XML, and a
					// missing or null Value gives a null XElement.
					if (xmlValueToken?.Type == JTokenType.Object)
						metadataObj = JsonConvert.DeserializeObject(jObject.ToString(), metadataDefinitionType);
					else
					{
						var valueStr = xmlValueToken?.Value<string>();
						var valueXml = valueStr != null ? XElement.Parse(valueStr) : null;
						metadataObj = new TypedValueMetadata<XElement>
						{
							Type = ValueTypes.Xml,
							Value = valueXml
						};
					}
				}
				else
				{
					metadataObj = JsonConvert.DeserializeObject(jObject.ToString(), metadataDefinitionType);
				}

				// Create is looked up on the closed metadata type and invoked by reflection. It
				// returns null when the built object is not that closed type.
				var createMethodInfo = metadataDefinitionType.GetMethod(nameof(TypedValueMetadata<bool>.Create), BindingFlags.Static | BindingFlags.Public);
				return createMethodInfo?.Invoke(null, new[] { metadataObj });
			}
			public override bool CanConvert(Type objectType)
			{
				return typeof(TypedValue).IsAssignableFrom(objectType);
			}

			public override bool CanWrite => true;
			
			private class TypedValueMetadata<T>
			{
				[DataMember(Name = "_type")]
				[JsonProperty(PropertyName = "_type")]
				public ValueTypes Type { get; set; }

				[DataMember]
				public T Value { get; set; }

				public static TypedValue Create(object obj)
				{
					if (!(obj is TypedValueMetadata<T> tv))
						return null;
					return ForValue(tv.Value, tv.Type);
				}
			}
		}
	}
}

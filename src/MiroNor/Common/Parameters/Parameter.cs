/*
 * Models a named, typed value whose ValueTypes kind picks an IValueTypeInfo that supplies the
 * storage type, equality and cloning. The abstract Parameter keeps the name, the read-only flag
 * and the kind, while the sealed Parameter<T> holds the value. The untyped Value routes through
 * ObjectValue into the typed setter, which converts the input and raises PropertyChanged only on a
 * real change. Factories build the generic type for a kind by reflection. After JSON or XML
 * data-contract deserialization, TypeInfo is restored and collection and dictionary items are
 * repaired.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using MiroNor.Common.Annotations;
using MiroNor.Common.Utils;
using MiroNor.Common.Utils.Json;
using MiroNor.Common.Utils.Xml;
using Newtonsoft.Json;
using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;

namespace MiroNor.Common.Parameters
{
    [DataContract(Namespace = "")]
    [JsonConverter(typeof(ParameterConverter))]
    public abstract class Parameter : IMutableParameter, IEquatable<Parameter>
    {
        /// <summary>
        /// Not a data member. Constructors set it and AfterDeserialize rebuilds it from _type, so
        /// it is null while deserialization fills the other members.
        /// </summary>
        protected IValueTypeInfo TypeInfo;

        [DataMember] private readonly ValueTypes _type;
        private string _name;
        private bool _isReadOnly;

        public abstract ITypedValueImpl Clone();

        [Obsolete("Only used for deserialization", true)]
        internal Parameter()
        {
        }

        internal Parameter(IValueTypeInfo typeInfo, string name)
        {
            TypeInfo = typeInfo ?? throw new ArgumentNullException(nameof(typeInfo));
            _type = typeInfo.Type;
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        /// <summary>
        /// Builds Parameter&lt;StorageType&gt; for the kind through its non-public (IValueTypeInfo,
        /// string) constructor, because the kind alone gives no compile-time T.
        /// </summary>
        public static Parameter New(ValueTypes type, string name)
        {
            var typeInfo = ValueTypeInfo.For(type);
            return (Parameter) typeof(Parameter<>)
                .MakeGenericType(typeInfo.StorageType).GetConstructor(
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
                    new[] {typeof(IValueTypeInfo), typeof(string)}, null)
                .Invoke(new object[] {typeInfo, name});
        }

        /// <summary>
        /// The value is first mapped by ValueTypeInfo.StorageValueFor and then passes through
        /// ObjectValue, which converts it when it is not already of the storage type.
        /// </summary>
        public static Parameter New(ValueTypes type, string name, object value)
        {
            var parameter = Parameter.New(type, name);
            parameter.Value = ValueTypeInfo.StorageValueFor(value);
            return parameter;
        }

        /// <summary>
        /// The cast to Parameter&lt;T&gt; throws InvalidCastException when T is not exactly the
        /// storage type for type.
        /// </summary>
        public static Parameter<T> New<T>(ValueTypes type, string name, T value = default(T))
        {
            var typeInfo = ValueTypeInfo.For(type);
            var parameter = (Parameter<T>) typeof(Parameter<>)
                .MakeGenericType(typeInfo.StorageType).GetConstructor(
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
                    new[] {typeof(IValueTypeInfo), typeof(string)}, null)
                .Invoke(new object[] {typeInfo, name});
            parameter.Value = value;
            return parameter;
        }

        /// <summary>
        /// Derives the kind from T through ValueTypeInfo.TypeFor and then proceeds as the overload
        /// above.
        /// </summary>
        public static Parameter<T> New<T>(string name, T value = default(T))
        {
            return Parameter.New<T>(ValueTypeInfo.TypeFor(typeof(T)), name, value);
        }

        [DataMember]
        public string Name
        {
            get => _name;
            set
            {
                // Skips the assignment and the PropertyChanged event when the name is unchanged
                // under ordinal comparison.
                if (_name == value) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public object Value
        {
            // Routes through ObjectValue so the typed subclass can convert incoming values.
            get => ObjectValue;
            set => ObjectValue = value;
        }

        internal abstract object ObjectValue { get; set; }

        [DataMember]
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value) return;
                _isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        /// <summary>
        /// Get actual value type.
        /// </summary>
        public ValueTypes Type => TypeInfo.Type;

        /// <summary>
        /// Display string for debugging purpose.
        /// </summary>
        public override string ToString()
        {
            return $"Parameter({Name},{Type})={Value}";
        }

        /// <summary>
        /// Determine whether the specified ITypedValue is equal to this instance.
        /// </summary>
        public bool Equals(ITypedValue other)
        {
            return Equals(other as Parameter);
        }

        /// <summary>
        /// Determine whether the specified Parameter is equal to this instance.
        /// </summary>
        public bool Equals(Parameter other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Compares the serialized kind, the name (case-sensitively) and the read-only flag
            // first, then leaves the value to the type info's comparison.
            if (_type != other._type || !string.Equals(Name, other.Name) || !IsReadOnly.Equals(other.IsReadOnly))
                return false;
            return TypeInfo.AreEqual(Value, other.Value);
        }


        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return Equals(obj as Parameter);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (int) _type;
                hashCode = (hashCode * 397) ^ (Name?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ IsReadOnly.GetHashCode();
                // A null value adds nothing to the hash.
                if (Value != null)
                    hashCode = (hashCode * 397) ^ Value.GetHashCode();
                return hashCode;
            }
        }

        public Stream Serialize(Stream output = null)
        {
            // A stream created here is rewound so the caller reads the JSON from the start. A
            // stream passed in is left positioned after the written data.
            var stream = output ?? new MemoryStream();
            var serializer = ValueTypeInfo.CreateJsonSerializer();
            serializer.WriteObject(stream, this);
            if (output == null)
                stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        public void Serialize(XmlWriter writer)
        {
            var serializer = ValueTypeInfo.CreateXmlSerializer();
            serializer.WriteObject(writer, this);
        }

        public string SerializeToString(bool useJson = true)
        {
            if (useJson)
            {
                using (var reader = new StreamReader(Serialize()))
                {
                    return reader.ReadToEnd();
                }
            }
            else
            {
                var stringBuilder = new StringBuilder();
                var writer = XmlWriter.Create(stringBuilder);
                Serialize(writer);
                // The writer buffers its output, so it must be flushed before the builder holds
                // the full XML.
                writer.Flush();
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Deserialize a memory stream JSON to Parameter entity.
        /// </summary>
        /// <param name="input">Stream with JSON represetation of Parameter entity.</param>
        public static Parameter Deserialize(Stream input)
        {
            var serializer = ValueTypeInfo.CreateJsonSerializer();
            // Wraps the input in an NsRemappingJsonStream built from TypedValue.NamespaceMappings
            // and TypedValue.TypeMapper.ProcessType before the serializer reads it. The XML
            // overload does the same with NsRemappingXmlReader.
            input = new NsRemappingJsonStream(input, TypedValue.NamespaceMappings, TypedValue.TypeMapper.ProcessType);
            return (Parameter) serializer.ReadObject(input);
        }

        public static Parameter Deserialize(XmlReader reader)
        {
            var serializer = ValueTypeInfo.CreateXmlSerializer();
            reader = new NsRemappingXmlReader(reader, TypedValue.NamespaceMappings, TypedValue.TypeMapper.ProcessType);
            return (Parameter) serializer.ReadObject(reader);
        }

        public static Parameter DeserializeFromString(string serialized, bool useJson = true)
        {
            if (useJson)
            {
                using (var memoryStream = new MemoryStream())
                {
                    // StreamWriter writes the text as UTF-8. The flush and the rewind to position
                    // 0 are both needed, or the serializer would find nothing to read.
                    using (var writer = new StreamWriter(memoryStream))
                    {
                        writer.Write(serialized);
                        writer.Flush();
                        memoryStream.Position = 0;
                        return Deserialize(memoryStream);
                    }
                }
            }
            else
            {
                using (var stringReader = new StringReader(serialized))
                {
                    using (var reader = XmlReader.Create(stringReader))
                    {
                        return Deserialize(reader);
                    }
                }
            }
        }

        [OnSerializing]
        private void BeforeSerialize(StreamingContext context)
        {
            // Refuses Undefined and any kind numbered 65500 or higher, throwing
            // NotSupportedException before anything is written.
            if (_type == ValueTypes.Undefined || (int) _type >= 65500)
                throw new NotSupportedException($"This parameter type is not supported for serialization: {_type}");
        }

        [OnDeserialized]
        private void AfterDeserialize(StreamingContext context)
        {
            // Restores the type info, which serialization does not carry, before any value repair.
            TypeInfo = ValueTypeInfo.For(_type);
            if (Value == null)
                return;
            // A collection may come back holding items that are not of its item type's storage
            // type. Only the first non-null item is tested; if it does not fit, every item is
            // rebuilt by passing its ToString text to the item type's Parse, with null items
            // parsed from the empty string. Assigning the result goes through the Value setter and
            // raises PropertyChanged.
            if (_type == ValueTypes.Collection)
            {
                var collection = (Collection) Value;
                var type = ValueTypeInfo.For(collection.ItemType);
                var first = collection.FirstOrDefault(value => value != null);
                if (first != null && !type.StorageType.IsAssignableFrom(first.GetType()))
                {
                    var converted = new Collection(type.Type);
                    foreach (var value in collection)
                        converted.Entry(type.Parse(value?.ToString() ?? ""));
                    Value = converted;
                }
            }
            else if (_type == ValueTypes.Dictionary)
            {
                var collection = (Dictionary) Value;
                var type = ValueTypeInfo.For(collection.ItemType);
                // An empty dictionary keeps its instance. With entries, the same first-item test
                // and re-parse as for collections apply, and the keys are kept unchanged.
                if (collection.Count > 0)
                {
                    var first = collection.FirstOrDefault(kvp => kvp.Value != null).Value;
                    if (first != null && !type.StorageType.IsAssignableFrom(first.GetType()))
                    {
                        var converted = new Dictionary(type.Type);
                        foreach (var kvp in collection)
                            converted.Entry(kvp.Key, type.Parse(kvp.Value?.ToString() ?? ""));
                        Value = converted;
                    }
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    [DataContract(Namespace = "", Name = "GenericParameterOf{0}")]
    public sealed class Parameter<T> : Parameter, IMutableParameter<T>
    {
        private T _value;

        [Obsolete("Only used for deserialization", true)]
        public Parameter()
        {
        }

        internal Parameter(IValueTypeInfo typeInfo, string name) : base(typeInfo, name)
        {
        }

        /// <summary>
        /// Because of the DataMember, deserialization writes through this setter while TypeInfo is
        /// still null. AreEqual works anyway, because the extension only type-tests its receiver
        /// and otherwise falls back to object.Equals.
        /// </summary>
        [DataMember]
        public new T Value
        {
            get => _value;
            set
            {
                // For a non-nullable value-type T the null test is always true, so equality alone
                // decides. For reference types, null replacing null does nothing, and any real
                // change raises PropertyChanged.
                if (value != null)
                {
                    if (TypeInfo.AreEqual(_value, value))
                        return;
                }
                else if (_value == null)
                {
                    return;
                }

                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        internal override object ObjectValue
        {
            get => Value;
            // Takes a T as it is and otherwise uses Convert.ChangeType; for example, a long 5
            // stored into Parameter<int> becomes int 5. Null into a non-nullable value-type T
            // makes ChangeType throw InvalidCastException, while for reference types null passes
            // through.
            set => Value = value is T typed ? typed : (T) Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Copies the name and the type info, and clones the value through the type info's Clone,
        /// which returns the same reference for values it cannot clone.
        /// </summary>
        public override ITypedValueImpl Clone()
        {
            return new Parameter<T>(TypeInfo, Name) {Value = (T) TypeInfo.Clone(Value)};
        }
    }
}

/*
 * Describes one named, typed parameter and reads or writes its value in generic or non-generic
 * string-keyed dictionaries. A read first wraps the lookup in a Maybe. TryConvert then tries to
 * turn the raw value into TValue, parsing XML for XElement and using Convert.ChangeType otherwise,
 * and the result is cast. Get throws or falls back to the default; TryGet reports success or
 * failure. ValueType comes from ValueTypeInfo unless one is passed in, and in that case its
 * storage type must equal TValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using MiroNor.Common.Extensions;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Config
{
    public sealed class ParameterDefinition<TValue> : IParameterDefinition<TValue>
    {
        private readonly TValue _default;
        /// <summary>
        /// This flag separates "no default" from a default that equals default(TValue), such as 0
        /// or null, which _default alone cannot show.
        /// </summary>
        private readonly bool _hasDefault;

        public ParameterDefinition(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            ValueType = ValueTypeInfo.TypeFor(typeof(TValue));
        }

        public ParameterDefinition(string name, TValue defaultValue)
            : this(name)
        {
            _default = defaultValue;
            _hasDefault = true;
        }

        public ParameterDefinition(string name, ValueTypes valueType)
            : this(name)
        {
            ValueType = valueType;
            // The ValueType set by the chained constructor is replaced here, and the new one must
            // store exactly TValue.
            if (ValueTypeInfo.For(ValueType).StorageType != typeof(TValue))
                throw new ArgumentException(
                    $"The value type {valueType} does not match the storage type {typeof(TValue)}", nameof(valueType));
        }

        public ParameterDefinition(string name, ValueTypes valueType, TValue defaultValue)
            : this(name, valueType)
        {
            _hasDefault = true;
            _default = defaultValue;
        }

        public string Name { get; }
        public ValueTypes ValueType { get; private set; }

        public object DefaultValue => _default;

        public TValue Get<T>(IDictionary<string, T> dictionary) => GetImpl(TryGetValue(dictionary));
        TValue IParameterDefinition<TValue>.Get(IDictionary dictionary) => GetImpl(TryGetValue(dictionary));

        private TValue GetImpl(Maybe<object> tryGet)
        {
            Maybe<TValue> cast = tryGet.Select(TryConvert).Cast<TValue>();
            // With a default, a missing key and a failed conversion both return it. Without one, a
            // missing key throws KeyNotFoundException and a value that can't be converted throws
            // InvalidCastException naming its actual type.
            if (_hasDefault)
            {
                return !cast.HasValue ? _default : cast.Value;
            }

            if (!tryGet.HasValue)
                throw new KeyNotFoundException($"The key \"{Name}\" could not be found.");
            if (cast.HasValue)
                return cast.Value;
            throw new InvalidCastException($"The value of \"{Name}\" was not of type {typeof(TValue)}, but of type {tryGet.Value.GetType()}.");
        }

        private Maybe<object> TryConvert(object value)
        {
            // Null and values already assignable to TValue pass through unchanged. For example,
            // with int, the stored string "42" becomes 42 through ChangeType; on failure the
            // original value goes on to the Cast step.
            if (value == null || typeof(TValue).IsAssignableFrom(value.GetType()))
                return value;

            if (typeof(TValue) == typeof(XElement))
                try { return XElement.Parse(value.ToString()); } catch { return value; }

            try { return Convert.ChangeType(value, typeof(TValue)); } catch { return value; }
        }

        public bool TryGet<T>(IDictionary<string, T> dictionary, out TValue value) => TryGetImpl(TryGetValue(dictionary), out value);
        bool IParameterDefinition<TValue>.TryGet(IDictionary dictionary, out TValue value) => TryGetImpl(TryGetValue(dictionary), out value);

        private bool TryGetImpl(Maybe<object> tryGet, out TValue value)
        {
            Maybe<TValue> cast = tryGet.Select(TryConvert).Cast<TValue>();
            // On failure the value is _default, which is default(TValue) when no default was
            // given.
            value = cast.HasValue ? cast.Value : _default;
            return cast.HasValue;
        }

        /// <summary>
        /// The value is cast through object, so at runtime it must really be a T, or
        /// InvalidCastException is thrown.
        /// </summary>
        public void Set<T>(IDictionary<string, T> dictionary, TValue value) => dictionary[Name] = (T)(object)value;
        void IParameterDefinition<TValue>.Set(IDictionary dictionary, TValue value) => dictionary[Name] = value;

        private Maybe<object> TryGetValue<T>(IDictionary<string, T> dictionary)
        {
            return dictionary.TryGetValue(Name, out T value) ? Maybe.Create((object)value) : Maybe.Nothing;
        }

        private Maybe<object> TryGetValue(IDictionary dictionary)
        {
            // Contains is checked before indexing, so a key stored with a null value still counts
            // as present.
            return dictionary.Contains(Name) ? Maybe.Create(dictionary[Name]) : Maybe.Nothing;
        }
    }
}

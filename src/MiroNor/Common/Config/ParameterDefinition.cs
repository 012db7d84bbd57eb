using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Config
{
    /// <summary>
    /// Contains methods for creating instances of <see cref="IParameterDefinition" />.
    /// </summary>
    public static class ParameterDefinition
    {
        /// <summary>
        /// The <see cref="MethodInfo" /> of the <see cref="Get{TValue, TDictValue}" /> method.
        /// </summary>
        public static readonly MethodInfo Get_MethodInfo = typeof(ParameterDefinition).GetMethod(nameof(Get), BindingFlags.Static | BindingFlags.Public);
        
        /// <summary>
        /// Creates a new <see cref="IParameterDefinition&lt;T&gt;" /> instance.
        /// </summary>
        /// <typeparam name="TEnum">The type of the enum.</typeparam>
        /// <param name="name">The name of the parameter.</param>
        /// <returns>Returns the new instance of <see cref="IParameterDefinition&lt;T&gt;" />.</returns>
        public static EnumParameterDefinition<TEnum> Enum<TEnum>(string name) where TEnum : struct
        {
            // With no default, Get throws when the stored value cannot be converted to the enum.
            return new EnumParameterDefinition<TEnum>(name);
        }

        /// <summary>
        /// Creates a new <see cref="IParameterDefinition&lt;T&gt;" /> instance.
        /// </summary>
        /// <typeparam name="TEnum">The type of the enum.</typeparam>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="defaultValue">The default value of the parameter.</param>
        /// <returns>Returns the new instance of <see cref="IParameterDefinition&lt;T&gt;" />.</returns>
        public static EnumParameterDefinition<TEnum> Enum<TEnum>(string name, TEnum defaultValue) where TEnum : struct
        {
            // With a default, Get returns defaultValue when the stored value is missing or does
            // not parse.
            return new EnumParameterDefinition<TEnum>(name, defaultValue);
        }
        
        /// <summary>
        /// Gets the value of the parameter from the dictionary.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the parameter.</typeparam>
        /// <typeparam name="TDictValue">The type of the values of the dictionary.</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="parameter">The parameter which identifies the value in the dictionary.</param>
        /// <returns>Returns the value.</returns>
        public static TValue Get<TValue, TDictValue>(this IDictionary<string, TDictValue> dictionary, IParameterDefinition<TValue> parameter)
        {
            // As an extension, this lets a caller write dictionary.Get(parameter), passing the
            // dictionary's value type on as T.
            return parameter.Get<TDictValue>(dictionary);
        }

        /// <summary>
        /// Tries to get the value of the parameter from the dictionary.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the parameter.</typeparam>
        /// <typeparam name="TDictValue">The type of the values of the dictionary.</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="parameter">The parameter which identifies the value in the dictionary.</param>
        /// <param name="value">The value.</param>
        /// <returns>Returns a value indication whether the value was found and could be converted.</returns>
        public static bool TryGet<TValue, TDictValue>(this IDictionary<string, TDictValue> dictionary, IParameterDefinition<TValue> parameter, out TValue value)
        {
            return parameter.TryGet<TDictValue>(dictionary, out value);
        }

        /// <summary>
        /// Sets the value of the parameter in the dictionary.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the parameter.</typeparam>
        /// <typeparam name="TDictValue">The type of the values of the dictionary.</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="parameter">The parameter which identifies the value in the dictionary.</param>
        /// <param name="value">The value.</param>
        /// <returns>Returns the dictionary.</returns>
        public static IDictionary<string, TDictValue> Set<TValue, TDictValue>(this IDictionary<string, TDictValue> dictionary, IParameterDefinition<TValue> parameter, TValue value) where TValue : TDictValue
        {
            // The constraint makes sure at compile time that the value fits the dictionary's value
            // type. Returning the dictionary lets calls chain, as in d.Set(a, 1).Set(b, 2).
            parameter.Set<TDictValue>(dictionary, value);
            return dictionary;
        }

        /// <summary>
        /// Creates a new <see cref="IParameterDefinition&lt;T&gt;" /> instance.
        /// </summary>
        /// <typeparam name="TValue">The type of the parameter value.</typeparam>
        /// <param name="name">The name of the parameter.</param>
        /// <returns>Returns the new instance of <see cref="IParameterDefinition&lt;T&gt;" />.</returns>
        public static ParameterDefinition<TValue> New<TValue>(string name)
        {
            return new ParameterDefinition<TValue>(name);
        }
        
        /// <summary>
        /// Creates a new <see cref="IParameterDefinition&lt;T&gt;" /> instance.
        /// </summary>
        /// <typeparam name="TValue">The type of the parameter value.</typeparam>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="valueType">Type of the value.</param>
        /// <returns>Returns the new instance of <see cref="IParameterDefinition&lt;T&gt;" />.</returns>
        public static ParameterDefinition<TValue> New<TValue>(string name, ValueTypes valueType)
        {
            return new ParameterDefinition<TValue>(name, valueType);
        }

        /// <summary>
        /// Creates a new <see cref="IParameterDefinition&lt;T&gt;" /> instance.
        /// </summary>
        /// <typeparam name="TValue">The type of the parameter value.</typeparam>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="defaultValue">The default value of the parameter.</param>
        /// <returns>Returns the new instance of <see cref="IParameterDefinition&lt;T&gt;" />.</returns>
        public static ParameterDefinition<TValue> New<TValue>(string name, TValue defaultValue)
        {
            return new ParameterDefinition<TValue>(name, defaultValue);
        }

        /// <summary>
        /// Creates a new <see cref="IParameterDefinition&lt;T&gt;" /> instance.
        /// </summary>
        /// <typeparam name="TValue">The type of the parameter value.</typeparam>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="valueType">Type of the value.</param>
        /// <param name="defaultValue">The default value of the parameter.</param>
        /// <returns>Returns the new instance of <see cref="IParameterDefinition&lt;T&gt;" />.</returns>
        public static ParameterDefinition<TValue> New<TValue>(string name, ValueTypes valueType, TValue defaultValue)
        {
            return new ParameterDefinition<TValue>(name, valueType, defaultValue);
        }
    }

    /// <summary>
    /// A parameter definition for <see cref="Enum" /> type parameters.
    /// </summary>
    /// <typeparam name="TEnum">The type of the enum.</typeparam>
    public sealed class EnumParameterDefinition<TEnum> : ParameterDefinition<TEnum, string> where TEnum : struct
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterDefinition{TValue, TRaw}"/> class.
        /// </summary>
        /// <param name="name">The name of the value.</param>
        public EnumParameterDefinition(string name) : base(name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterDefinition{TValue, TRaw}" /> class.
        /// </summary>
        /// <param name="name">The name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        public EnumParameterDefinition(string name, TEnum defaultValue) : base(name, defaultValue)
        {
        }

        /// <see cref="ParameterDefinition{TValue, TRaw}.Convert" />
        protected override string Convert(TEnum value)
        {
            // Stores the member name. Flag combinations become a comma list, and a value with no
            // named member becomes its number.
            return value.ToString();
        }

        /// <see cref="ParameterDefinition{TValue, TRaw}.TryConvert(TRaw, out TValue)" />
        protected override bool TryConvert(string raw, out TEnum value)
        {
            // Case is ignored, so "red" and "RED" read back the same. Numeric strings also parse,
            // even when the number is not a defined member.
            return System.Enum.TryParse(raw, true, out value);
        }
    }
    
    /// <summary>
    /// A parameter definition with conversion.
    /// </summary>
    /// <typeparam name="TValue">The type of the parameter value.</typeparam>
    /// <typeparam name="TRaw">The type of the raw parameter value.</typeparam>
    public abstract class ParameterDefinition<TValue, TRaw> : IParameterDefinition<TValue>
    {
        /// <summary>
        /// Storage under Name is left to the raw definition. This class only converts between
        /// TValue and TRaw.
        /// </summary>
        private readonly IParameterDefinition<TRaw> _rawDefinition;
        private readonly TValue _default;
        /// <summary>
        /// Kept apart from _default because default(TValue), such as 0 or the first enum member,
        /// can itself be a real default.
        /// </summary>
        private readonly bool _hasDefault;

        /// <summary>
        /// Converts the parameter value to a raw value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>Returns the converted value.</returns>
        protected abstract TRaw Convert(TValue value);

        /// <summary>
        /// Tries to transform the parameter value from a raw value.
        /// </summary>
        /// <param name="rawValue">The raw value.</param>
        /// <param name="value">The value.</param>
        /// <returns>Returns a value indicating whether the transformation was successful.</returns>
        protected abstract bool TryConvert(TRaw rawValue, out TValue value);

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterDefinition{TValue, TRaw}"/> class.
        /// </summary>
        /// <param name="name">The name of the value.</param>
        protected ParameterDefinition(string name)
        {
            // The raw definition gets no default. Defaults are kept here in their TValue form.
            _rawDefinition = new ParameterDefinition<TRaw>(name);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterDefinition{TValue, TRaw}" /> class.
        /// </summary>
        /// <param name="name">The name of the value.</param>
        /// <param name="defaultValue">The default value.</param>
        protected ParameterDefinition(string name, TValue defaultValue) : this(name)
        {
            _default = defaultValue;
            _hasDefault = true;
        }

        /// <see cref="IParameter.Name" />
        public string Name => _rawDefinition.Name;

        /// <see cref="IParameter.ValueType" />
        public ValueTypes ValueType => _rawDefinition.ValueType;

        /// <see cref="IParameter.DefaultValue" />
        public object DefaultValue
        {
            get
            {
                // A typed default takes precedence over anything the raw definition reports.
                if (_hasDefault) return _default;
                object value = _rawDefinition.DefaultValue;
                // A null or wrongly typed raw default gives null, and so does a raw default that
                // fails to convert.
                if (!(value is TRaw)) return null;
                return TryConvert((TRaw)value, out var result) ? (object)result : null;
            }
        }

        /// <see cref="IParameterDefinition{TValue}.Get{T}" />
        public TValue Get<T>(IDictionary<string, T> dictionary)
        {
            return GetImpl(dictionary, TryGetRaw, _rawDefinition.Get);
        }

        /// <see cref="IParameterDefinition{TValue}.Get(System.Collections.IDictionary)" />
        TValue IParameterDefinition<TValue>.Get(IDictionary dictionary)
        {
            return GetImpl(dictionary, TryGetRaw, _rawDefinition.Get);
        }

        /// <summary>
        /// Generic over the dictionary kind, so both Get overloads share this logic.
        /// </summary>
        private TValue GetImpl<TDict>(TDict dictionary, Func<TDict, Maybe<TRaw>> tryGetRaw, Func<TDict, TRaw> getRaw)
        {
            // With a default, a missing or unconvertible value quietly yields the default.
            if (_hasDefault)
            {
                var raw = tryGetRaw(dictionary);
                if (raw.HasValue && TryConvert(raw.Value, out var converted))
                    return converted;
                return _default;
            }

            // Without a default, the raw Get decides what a missing key does. A present value that
            // cannot be converted throws below.
            TRaw value = getRaw(dictionary);
            if (TryConvert(value, out var result))
                return result;
            
            // The message names the parameter, the raw value and the target type, to help trace
            // bad configuration.
            throw new InvalidOperationException("The value of \"" + Name + "\" could not be converted from " + value + " to " + typeof(TValue) + ".");
        }
        
        /// <see cref="IParameterDefinition{TValue}.TryGet{T}" />
        public bool TryGet<T>(IDictionary<string, T> dictionary, out TValue value)
        {
            return TryGetImpl(TryGetRaw(dictionary), out value);
        }
        
        /// <see cref="IParameterDefinition{TValue}.TryGet(System.Collections.IDictionary,out TValue)" />
        bool IParameterDefinition<TValue>.TryGet(IDictionary dictionary, out TValue value)
        {
            return TryGetImpl(TryGetRaw(dictionary), out value);
        }

        private bool TryGetImpl(Maybe<TRaw> tryGetRaw, out TValue value)
        {
            // A failed TryConvert may leave anything in value, so the line after this overwrites
            // it.
            if (tryGetRaw.HasValue && TryConvert(tryGetRaw.Value, out value))
                return true;
            // With no default, this is default(TValue), so callers must check the return value.
            value = _default;
            return false;
        }

        /// <see cref="IParameterDefinition{TValue}.Set{T}" />
        public void Set<T>(IDictionary<string, T> dictionary, TValue value)
        {
            // Converts before storing, so the dictionary holds the raw form; an enum, for example,
            // is stored as its name.
            _rawDefinition.Set(dictionary, Convert(value));
        }

        /// <see cref="IParameterDefinition{TValue}.Set(IDictionary,TValue)" />
        void IParameterDefinition<TValue>.Set(IDictionary dictionary, TValue value)
        {
            _rawDefinition.Set(dictionary, Convert(value));
        }

        private Maybe<TRaw> TryGetRaw<T>(IDictionary<string, T> dictionary)
        {
            // Both dictionary kinds end up as a Maybe, so GetImpl and TryGetImpl follow one path.
            return Maybe<TRaw>.Try(_rawDefinition.TryGet, dictionary);
        }
        
        private Maybe<TRaw> TryGetRaw(IDictionary dictionary)
        {
            return Maybe<TRaw>.Try(_rawDefinition.TryGet, dictionary);
        }
    }
}

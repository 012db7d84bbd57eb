using System.Collections;
using System.Collections.Generic;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Config
{
    /// <summary>
    /// Names a value kept in a dictionary (configuration, event data) together with its type and default.
    /// </summary>
    public interface IParameterDefinition
    {
        /// <summary>
        /// The key under which the value is stored in the dictionary.
        /// </summary>
        string Name { get; }

        ValueTypes ValueType { get; }

        /// <summary>
        /// Untyped, so definitions of different value types can be handled together. The shown
        /// implementation gives null when no default can be produced.
        /// </summary>
        object DefaultValue { get; }
    }

    /// <summary>
    /// A typed <see cref="IParameterDefinition"/> that reads and writes its value in dictionaries.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public interface IParameterDefinition<TValue> : IParameterDefinition
    {
        /// <summary>
        /// Gets the value; the default if it is missing or cannot be converted, or an exception if there is no default.
        /// </summary>
        TValue Get<T>(IDictionary<string, T> dictionary);

        /// <see cref="Get{T}" />
        TValue Get(IDictionary dictionary);

        /// <summary>
        /// Tries to get the value; <paramref name="value"/> is the default if this fails.
        /// </summary>
        bool TryGet<T>(IDictionary<string, T> dictionary, out TValue value);

        /// <see cref="TryGet{T}" />
        bool TryGet(IDictionary dictionary, out TValue value);

        /// <summary>
        /// Sets the value.
        /// </summary>
        void Set<T>(IDictionary<string, T> dictionary, TValue value);

        /// <see cref="Set{T}" />
        void Set(IDictionary dictionary, TValue value);
    }
}

using System;

namespace MiroNor.Common {
    /// <summary>
    /// An optional value.
    /// </summary>
    public interface IMaybe<out T> {
        /// <summary>
        /// Gets whether there is a value.
        /// </summary>
        bool HasValue { get; }

        /// <summary>
        /// Gets the value; throws if there is none.
        /// </summary>
        T Value { get; }

        /// <summary>
        /// Gets the value, or the default value of its type if there is none.
        /// </summary>
        T GetValueOrDefault();

        IMaybe<TResult> Cast<TResult>();

        /// <summary>
        /// Applies selector to the value, giving an optional value of the result type.
        /// </summary>
        IMaybe<TResult> Select<TResult>(Func<T, TResult> selector);

        IMaybe<T> Where(Func<T, bool> predicate);
    }
}

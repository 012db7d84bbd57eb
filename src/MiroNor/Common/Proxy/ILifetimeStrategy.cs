using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
    /// <summary>
    /// Creates, validates and destroys the values a proxy works with.
    /// </summary>
    public interface ILifetimeStrategy<T> : IDisposable
    {
        /// <summary>
        /// Creates a new value.
        /// </summary>
        T CreateNew();

        /// <summary>
        /// Determines whether the value may still be used after the given exception was thrown while using it.
        /// </summary>
        bool IsValid(T value, [NotNull] Exception exception);

        /// <summary>
        /// Destroys a value that is no longer used.
        /// </summary>
        void Destroy(T value);
    }
}

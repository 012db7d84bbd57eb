using System;

namespace MiroNor.Common.Dependencies
{
    /// <summary>
    /// A handle on a service instance; disposing it tells the provider that the instance is no longer used.
    /// </summary>
    public interface ILifeTimeInstance : IDisposable
    {
        /// <summary>
        /// Gets the current instance (null if there is none).
        /// </summary>
        object Instance { get; }

        /// <summary>
        /// Gets whether the instance may have been replaced since it was last read.
        /// </summary>
        bool IsDirty { get; }
    }

    /// <summary>
    /// A handle on a service instance of a known type.
    /// </summary>
    public interface ILifeTimeInstance<out T> : ILifeTimeInstance
    {
        /// <summary>
        /// Hides the object-typed Instance of the base, so the same instance is seen as object
        /// through ILifeTimeInstance and as T through this interface.
        /// </summary>
        new T Instance { get; }
    }
}

using System;

namespace MiroNor.Common.Dependencies
{
    /// <summary>
    /// Registers the services of an application. Each method returns whether it succeeded.
    /// </summary>
    public interface IServiceContainerBuilder
    {
        /// <summary>
        /// Registers a factory that is called on each request of the service.
        /// </summary>
        bool RegisterService<TService>(Func<ILifeTimeInstance<TService>> factory) where TService : class;

        /// <summary>
        /// Registers a factory that creates the (single) instance of the service on its first request.
        /// </summary>
        bool RegisterService<TService>(Func<IServiceLocator, TService> factory) where TService : class;

        /// <summary>
        /// Registers the instance of the service.
        /// </summary>
        bool RegisterService<TService>(TService instance) where TService : class;

        /// <summary>
        /// In SimpleServiceLocator this returns false only when neither an instance nor a factory
        /// was registered for the type. Otherwise both are removed, so the next request gives no
        /// instance.
        /// </summary>
        bool DeregisterService<TService>() where TService : class;

        /// <summary>
        /// Replaces the instance of the service by the result of the given function (e.g. a decorator of it).
        /// </summary>
        bool ExtendService<TService>(Func<IServiceLocator, TService, TService> factory) where TService : class;
    }
}

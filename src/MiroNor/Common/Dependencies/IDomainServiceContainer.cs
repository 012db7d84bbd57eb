using System;

namespace MiroNor.Common.Dependencies
{
    /// <summary>
    /// A <see cref="IDomainServiceLocator"/> that services can be registered with. Each method returns false
    /// if it changed nothing (e.g. the service was registered already).
    /// </summary>
    public interface IDomainServiceContainer : IDomainServiceLocator
    {
        /// <summary>
        /// The factory gets the domain and returns a lifetime handle, so it decides how long each
        /// domain's instance lives.
        /// </summary>
        bool RegisterService<TService>(Func<Huid, ILifeTimeInstance<TService>> factory) where TService : class;

        /// <summary>
        /// The factory also gets the locator, so it can resolve other services for the same domain.
        /// </summary>
        bool RegisterService<TService>(Func<Huid, IDomainServiceLocator, TService> factory) where TService : class;

        /// <summary>
        /// Registers an instance for the given domain only.
        /// </summary>
        bool RegisterService<TService>(Huid domain, TService instance) where TService : class;

        bool DeregisterService<TService>() where TService : class;

        /// <summary>
        /// Replaces each instance of the registered service by the result of the given function.
        /// </summary>
        bool ExtendService<TService>(Func<Huid, IDomainServiceLocator, TService, TService> factory) where TService : class;
    }

    /// <summary>
    /// A domain service container that registers services by their <see cref="Type"/>.
    /// </summary>
    public interface IDomainServiceContainerNonGeneric
    {
        /// <summary>
        /// Same as the generic registration, but the service type is chosen at run time.
        /// </summary>
        bool RegisterService(Type type, Func<Huid, ILifeTimeInstance> factory);
    }
}

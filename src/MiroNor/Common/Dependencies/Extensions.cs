/*
 * Adapts domain-aware locators and containers to the plain IServiceLocator and IServiceContainer
 * interfaces by binding one Huid domain at construction. ForDomain creates the wrapper, and every
 * lookup then passes the stored domain through. The container wrapper forwards registrations and
 * hands itself to factories as their locator.
 */
using System;
using System.Collections.Generic;

namespace MiroNor.Common.Dependencies
{
    public static class Extensions
    {
        private class DomainServiceLocator : IServiceLocator
        {
            /// <summary>
            /// Protected so the container subclass can register instances for the same domain.
            /// </summary>
            protected readonly Huid Domain;
            private readonly IDomainServiceLocator _locator;

            public DomainServiceLocator(IDomainServiceLocator locator, Huid domain)
            {
                Domain = domain;
                _locator = locator;
            }

            public ILifeTimeInstance<TService> GetService<TService>() where TService : class
            {
                return _locator.GetService<TService>(Domain);
            }

            public IEnumerable<ILifeTimeInstance<TService>> GetServicesOfType<TService>() where TService : class
            {
                return _locator.GetServicesOfType<TService>(Domain);
            }
        }

        private class DomainServiceContainer : DomainServiceLocator, IServiceContainer
        {
            private readonly IDomainServiceContainer _container;

            public DomainServiceContainer(IDomainServiceContainer container, Huid domain) : base(container, domain)
            {
                _container = container;
            }

            public bool RegisterService<TService>(Func<ILifeTimeInstance<TService>> factory) where TService : class
            {
                // The domain the container passes to the factory is ignored; the wrapped factory
                // is called without it.
                return _container.RegisterService<TService>(domain => factory());
            }

            public bool RegisterService<TService>(Func<IServiceLocator, TService> factory) where TService : class
            {
                // Factories receive this wrapper, bound to Domain, rather than the locator the
                // container supplies.
                return _container.RegisterService<TService>((domain, locator) => factory(this));
            }

            public bool RegisterService<TService>(TService instance) where TService : class
            {
                return _container.RegisterService(Domain, instance);
            }

            public bool DeregisterService<TService>() where TService : class
            {
                // No domain is passed here, unlike the single-instance registration above.
                return _container.DeregisterService<TService>();
            }

            public bool ExtendService<TService>(Func<IServiceLocator, TService, TService> factory)
                where TService : class
            {
                // The existing service is passed through, and the locator given to the extender is
                // this wrapper.
                return _container.ExtendService<TService>((domain, locator, service) => factory(this, service));
            }
        }

        /// <summary>
        /// Each call creates a new wrapper; nothing is cached.
        /// </summary>
        public static IServiceLocator ForDomain(this IDomainServiceLocator @this, Huid domain)
        {
            return new DomainServiceLocator(@this, domain);
        }

        public static IServiceContainer ForDomain(this IDomainServiceContainer @this, Huid domain)
        {
            return new DomainServiceContainer(@this, domain);
        }
    }
}

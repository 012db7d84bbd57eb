/*
 * Resolves services by type from two stores: fixed instances, and factories with an optional chain
 * of extension functions. Lookups try the instance store first, so an instance hides any factory
 * kept for the same type. A factory that takes the locator runs once, and its result is cached as
 * an instance. A factory that yields a lifetime instance runs on every lookup and is never cached.
 * Registration and extension calls change both stores, so their order decides which object later
 * lookups return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MiroNor.Common.Collections;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Dependencies
{
    /// <summary>
    /// A simple implementation of <see cref="ISimpleServiceLocator" /> and <see cref="IServiceLocatorAndInquiry" />.
    /// </summary>
    public sealed class SimpleServiceLocator : ISimpleServiceLocator, IServiceLocatorAndInquiry
    {
        /// <summary>
        /// Instances keyed by service type; filled by Register and by caching the results of
        /// locator-taking factories.
        /// </summary>
        private readonly TypeDictionary<object> _services = new TypeDictionary<object>();
        /// <summary>
        /// Factories keyed by service type; an entry stays here even after its result has been
        /// cached in _services.
        /// </summary>
        private readonly TypeDictionary<ServiceFactory> _serviceFactories = new TypeDictionary<ServiceFactory>();

        /// <see cref="ISimpleServiceLocator.Register{TService}(TService)" />
        public SimpleServiceLocator Register<TService>(TService instance) where TService : class
        {
            Register(typeof(TService), instance);
            return this;
        }

        /// <see cref="ISimpleServiceLocator.Register(System.Type,object)" />
        public SimpleServiceLocator Register(Type type, object instance)
        {
            // Replaces any earlier instance for the type. A factory for the type is left in place
            // but is shadowed, since GetService checks instances first.
            _services.AddOrUpdate(type, instance, prev => instance);
            return this;
        }

        /// <see cref="ISimpleServiceLocator.RegisterFactory{TService}(System.Func{ILifeTimeInstance{TService}})" />
        public SimpleServiceLocator RegisterFactory<TService>(Func<ILifeTimeInstance<TService>> factory) where TService : class
        {
            // Drops a cached or registered instance so that the new factory is not hidden by it.
            _services.TryRemove(typeof(TService), out _);
            RegisterServiceFactory<TService>(factory);
            return this;
        }

        /// <see cref="ISimpleServiceLocator.RegisterFactory{TService}(System.Func{MiroNor.Common.Dependencies.IServiceLocator,TService})" />
        public SimpleServiceLocator RegisterFactory<TService>(Func<IServiceLocator, TService> factory) where TService : class
        {
            object service;
            _services.TryRemove(typeof(TService), out service);
            RegisterServiceFactory<TService>(factory);
            return this;
        }

        /// <see cref="ISimpleServiceLocator.RegisterExtendFactory{TService}" />
        public SimpleServiceLocator RegisterExtendFactory<TService>(Func<IServiceLocator, TService, TService> factory) where TService : class
        {
            TService service;
            // Takes out any current instance so it can be rewrapped as a factory below.
            _services.TryRemove(out service);
            if (service != null)
            {
                _serviceFactories.TryRemove(typeof(TService), out _); // a resolved instance has the earlier extensions already
                // The instance becomes the output of a locator-taking factory. The extension
                // registered next is then applied to it once, on the next lookup, and the result
                // is cached again.
                RegisterFactory<TService>(locator => service);
            }

            ServiceFactory serviceFactory;
            // The extension takes effect only if a factory exists at this point; with neither an
            // instance nor a factory for the type, nothing is recorded.
            if (_serviceFactories.TryGet(typeof(TService), out serviceFactory))
            {
                // Appends to the chain on the stored object itself and returns that same object.
                ServiceFactory newServiceFactory = serviceFactory.GetExtendedServiceFactory(factory);
                _serviceFactories.TryUpdate(typeof(TService), newServiceFactory, serviceFactory);
            }
            return this;
        }

        /// <see cref="IServiceLocatorInquiry.Supports{TService}" />
        public bool Supports<TService>()
        {
            return Supports(typeof(TService));
        }

        /// <see cref="IServiceLocatorInquiryNonGeneric.Supports{TService}" />
        public bool Supports(Type serviceType)
        {
            return _services.Contains(serviceType) || _serviceFactories.Contains(serviceType);
        }

        /// <see cref="IServiceLocator.GetService{TService}" />
        public ILifeTimeInstance<TService> GetService<TService>() where TService : class
        {
            TService service;
            // Cached or registered instances win over factories.
            if (_services.TryGet(out service))
                return LifeTimeInstance.Constant(service);

            ServiceFactory serviceFactory;
            if (_serviceFactories.TryGet(typeof(TService), out serviceFactory))
            {
                // Dispatches on the delegate shape stored at registration; a factory of any other
                // shape falls through to Never.
                switch (serviceFactory.Factory)
                {
                    case Func<ILifeTimeInstance<TService>> func:
                        var extension = serviceFactory.GetExtensionFactory<TService>();
                        // Not cached: each lookup calls the factory again, and the extension chain
                        // is applied through a converting wrapper around the fresh lifetime
                        // instance.
                        return extension == null ? func() : new DomainServiceContainer.ConvertingLifeTimeInstance<TService>(func(), service => extension(this, service));
                    case Func<IServiceLocator, TService> func:
                        TService instance = func(this);
                        var extFunc = serviceFactory.GetExtensionFactory<TService>();
                        if (extFunc != null)
                            instance = extFunc(this, instance);
                        // Caching makes later lookups return this same extended object without
                        // running the factory or the extensions again.
                        _services.AddOrUpdate(typeof(TService), instance, prev => instance);
                        return LifeTimeInstance.Constant(instance);
                }
            }
            // Unregistered types yield Never rather than null.
            return LifeTimeInstance.Never<TService>();
        }

        /// <see cref="IServiceLocator.GetServicesOfType{TService}" />
        public IEnumerable<ILifeTimeInstance<TService>> GetServicesOfType<TService>() where TService : class
        {
            // Lazy: registrations are read while the caller enumerates. Each matching type is
            // resolved through GetService, which may cache results as it goes.
            foreach (TypeInfo typeInfo in GetTypesOfType(typeof(TService).GetTypeInfo()))
            {
                // GetService must be called with the concrete registered type, which is known only
                // at runtime, so the generic method is closed by reflection.
                MethodInfo methodInfo = GetType().GetTypeInfo().GetDeclaredMethod("GetService").MakeGenericMethod(typeInfo.AsType());
                yield return (ILifeTimeInstance<TService>)methodInfo.Invoke(this, null);
            }
        }

        /// <see cref="IServiceContainerBuilder.RegisterService{TService}(System.Func{ILifeTimeInstance{TService}})" />
        bool IServiceContainerBuilder.RegisterService<TService>(Func<ILifeTimeInstance<TService>> factory)
        {
            RegisterFactory<TService>(factory);
            return true;
        }

        /// <see cref="IServiceContainerBuilder.RegisterService{TService}(System.Func{MiroNor.Common.Dependencies.IServiceLocator,TService})" />
        bool IServiceContainerBuilder.RegisterService<TService>(Func<IServiceLocator, TService> factory)
        {
            RegisterFactory<TService>(factory);
            return true;
        }

        /// <see cref="IServiceContainerBuilder.RegisterService{TService}(TService)" />
        bool IServiceContainerBuilder.RegisterService<TService>(TService instance)
        {
            Register<TService>(instance);
            return true;
        }

        /// <see cref="IServiceContainerBuilder.DeregisterService{TService}" />
        bool IServiceContainerBuilder.DeregisterService<TService>()
        {
            bool removed = _services.TryRemove(typeof(TService), out _);
            // The non-short-circuit or clears both stores; the result is true if either store held
            // the type.
            removed |= _serviceFactories.TryRemove(typeof(TService), out _);
            return removed;
        }

        /// <see cref="IServiceContainerBuilder.ExtendService{TService}" />            
        bool IServiceContainerBuilder.ExtendService<TService>(Func<IServiceLocator, TService, TService> factory)
        {
            RegisterExtendFactory<TService>(factory);
            return true;
        }

        private IEnumerable<TypeInfo> GetTypesOfType(TypeInfo info)
        {
            // Distinct is needed because a type resolved from a locator-taking factory is a key in
            // both stores.
            return GetMatchingTypes().Distinct();

            IEnumerable<TypeInfo> GetMatchingTypes()
            {
                foreach (KeyValuePair<Type, ServiceFactory> entry in _serviceFactories)
                {
                    TypeInfo typeInfo = entry.Key.GetTypeInfo();
                    if (info.IsAssignableFrom(typeInfo))
                        yield return typeInfo;
                }
                foreach (KeyValuePair<Type, object> entry in _services)
                {
                    TypeInfo typeInfo = entry.Key.GetTypeInfo();
                    if (info.IsAssignableFrom(typeInfo))
                        yield return typeInfo;
                }
            }
        }
        
        private void RegisterServiceFactory<TService>(object factory) where TService : class
        {
            // On update, the existing object is kept and only its delegate is swapped, so
            // extensions added earlier also apply to the new factory.
            _serviceFactories.AddOrUpdate(typeof(TService),
                ServiceFactory.CreateFactory(factory),
                prev =>
                {
                    prev.Factory = factory;
                    return prev;
                }
            );
        }

        /// <summary>
        /// Holds one factory delegate, of either shape GetService accepts, plus the composed
        /// extension chain for its type.
        /// </summary>
        private class ServiceFactory
        {
            private Func<IServiceLocator, object, object> _extensionFactory;

            private ServiceFactory(object factory)
            {
                Factory = factory;
            }
            
            public object Factory { get; set; }
            
            public static ServiceFactory CreateFactory(object factory)
            {
                return new ServiceFactory(factory);
            }

            public ServiceFactory GetExtendedServiceFactory<TService>(Func<IServiceLocator, TService, TService> factory) where TService : class
            {
                if (_extensionFactory != null)
                {
                    var previousFactory = _extensionFactory;
                    // Composes in registration order: after extensions A then B, a service s
                    // becomes B(locator, A(locator, s)).
                    _extensionFactory = (locator, service) => factory(locator, (TService) previousFactory(locator, service));
                }
                else
                {
                    _extensionFactory = (locator, service) => factory(locator, (TService)service);
                }
                return this;
            }

            public Func<IServiceLocator, TService, TService> GetExtensionFactory<TService>() where TService : class
            {
                // Null when no extension was added, which GetService uses to skip the wrapping
                // step.
                return _extensionFactory != null ? (locator, service) => (TService)_extensionFactory(locator, service) : null;
            }
        }
    }
}

/*
 * Keeps services per type and per domain key, served by lifetime factories, by instance factories
 * or by instances registered directly. _lifeTimeFactories also acts as the type registry: a null
 * value marks a type served by _instanceFactories or _instances, and it blocks a lifetime factory
 * for that type. Lookups return lifetime wrappers. When nothing is stored yet,
 * FutureInstanceLifeTime waits until Instance is first read, then resolves the service and caches
 * an instance-factory result in _instances. ExtendService layers a conversion over whichever kind
 * of registration the type has.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Extensions;
using MiroNor.Common.Interfaces;

namespace MiroNor.Common.Dependencies
{
    public sealed class DomainServiceContainer : IDomainServiceContainer, IDomainServiceLocator, IDomainServiceContainerNonGeneric
    {
        /// <summary>
        /// Per-type lifetime factories. A null value is a marker meaning the type is served by
        /// _instanceFactories or _instances.
        /// </summary>
        private readonly ConcurrentDictionary<Type, Func<Huid, ILifeTimeInstance>> _lifeTimeFactories =
            new ConcurrentDictionary<Type, Func<Huid, ILifeTimeInstance>>();

        private readonly ConcurrentDictionary<Type, Func<Huid, IDomainServiceLocator, object>> _instanceFactories =
            new ConcurrentDictionary<Type, Func<Huid, IDomainServiceLocator, object>>();

        /// <summary>
        /// Type, then domain, to instance: holds explicit registrations and the results of instance
        /// factories.
        /// </summary>
        private readonly ConcurrentDictionary<Type, ConcurrentDictionary<Huid, object>> _instances =
            new ConcurrentDictionary<Type, ConcurrentDictionary<Huid, object>>();

        #region Implementation of IDomainServiceLocator

        public ILifeTimeInstance<TService> GetService<TService>(Huid domain)
            where TService : class
        {
            // Only an already stored instance is returned directly. Factories are not run here but
            // on the first read of the returned wrapper's Instance.
            if (_instances.TryGetValue(typeof(TService), out var map)
                && map.TryGetValue(domain, out var instance))
            {
                return LifeTimeInstance.Constant((TService) instance);
            }

            return new FutureInstanceLifeTime<TService>(this, domain);
        }

        /// <summary>
        /// Resolves on first read of Instance and then stays bound to that result, so registrations
        /// made after resolution are not seen.
        /// </summary>
        private class FutureInstanceLifeTime<TService> : ILifeTimeInstance<TService> where TService : class
        {
            private readonly DomainServiceContainer _container;
            private readonly Huid _domain;
            private readonly Type _serviceType;

            private ILifeTimeInstance<TService> _instance;

            /// <summary>
            /// serviceType lets the wrapper resolve a concrete registered type while exposing it as
            /// TService, as GetServicesOfType does.
            /// </summary>
            public FutureInstanceLifeTime(DomainServiceContainer container, Huid domain, Type serviceType = null)
            {
                _domain = domain;
                _serviceType = serviceType ?? typeof(TService);
                _container = container;
            }

            public TService Instance
            {
                get
                {
                    if (_instance != null)
                    {
                        return _instance.Instance;
                    }

                    if (_container._instances.TryGetValue(_serviceType, out var map)
                        && map.TryGetValue(_domain, out var service))
                    {
                        _instance = LifeTimeInstance.Constant((TService) service);
                        return _instance.Instance;
                    }

                    if (_container._instanceFactories.TryGetValue(_serviceType, out var factory))
                    {
                        // GetOrAdd keeps whichever instance was stored first, so racing readers
                        // end up with the same object and any extra one built is discarded.
                        var domainMap = _container._instances.GetOrAdd(_serviceType,
                            (t) => new ConcurrentDictionary<Huid, object>());
                        var service1 = (TService) factory(_domain, _container);
                        // A null result is not cached, so the factory runs again on the next read.
                        if (service1 != null)
                        {
                            service1 = (TService) domainMap.GetOrAdd(_domain, service1);
                            _instance = LifeTimeInstance.Constant(service1);
                            return _instance.Instance;
                        }
                    }

                    if (_container._lifeTimeFactories.TryGetValue(_serviceType, out var ltfactory) && ltfactory != null)
                    {
                        _instance = LifeTimeInstance.Cast<TService>(ltfactory(_domain));
                        return _instance.Instance;
                    }

                    // Nothing resolved: the wrapper stays unbound, so a later read tries again.
                    return null;
                }
            }

            /// <summary>
            /// Reports dirty until resolution has succeeded.
            /// </summary>
            public bool IsDirty => _instance?.IsDirty ?? true;
            object ILifeTimeInstance.Instance => Instance;

            public void Dispose()
            {
                _instance?.Dispose();
            }
        }

        /// <summary>
        /// Lazy iterator: the maps are read and factories invoked only as the sequence is
        /// enumerated, so each enumeration calls every matching lifetime factory again.
        /// </summary>
        public IEnumerable<ILifeTimeInstance<TService>> GetServicesOfType<TService>(Huid domain)
            where TService : class
        {
            var factories = _lifeTimeFactories
                .Where(ltf => ltf.Key.IsA<TService>() && ltf.Value != null)
                .Select(ltf => ltf.Value);
            foreach (var factory in factories)
            {
                yield return LifeTimeInstance.Cast<TService>(factory(domain));
            }

            // A type with an instance factory usually also has an entry in _instances, hence
            // Distinct. Types with only lifetime factories are not in these maps.
            var serviceTypes = _instanceFactories.Keys.Concat(_instances.Keys).Distinct()
                .Where(t => t.IsA<TService>());
            foreach (var serviceType in serviceTypes)
            {
                if (_instances.TryGetValue(serviceType, out var map)
                    && map.TryGetValue(domain, out var value))
                {
                    yield return LifeTimeInstance.Constant((TService) value);
                    continue;
                }

                yield return new FutureInstanceLifeTime<TService>(this, domain, serviceType);
            }
        }

        public ILifeTimeInstance<IDomainLookup<TService>> GetDomainLookup<TService>()
            where TService : class
        {
            // discover if the service in question is defined for the root
            var lifeTimeFactories = _lifeTimeFactories
                .Where(ltf => ltf.Key.IsA<TService>() && ltf.Value != null)
                .Select(ltf => ltf.Value);
            foreach (var lifeTimeFactory in lifeTimeFactories)
            {
                // resolve for the root domain
                var lifeTimeInstance = lifeTimeFactory(Huid.Root);
                // Only the root domain is checked. A factory result typed as a lookup is returned
                // as is.
                if (lifeTimeInstance is ILifeTimeInstance<IDomainLookup<TService>> lcast)
                    return lcast;

                // A result not typed as a lookup is still accepted when its current instance
                // implements the lookup interface.
                if (lifeTimeInstance.Instance is IDomainLookup<TService> lookup)
                    return LifeTimeInstance.Constant(lookup);
            }

            // discover if the service in question is defined for the root
            var serviceTypes = _instanceFactories.Keys.Concat(_instances.Keys).Distinct()
                .Where(t => t.IsA<TService>());
            // Only instances already stored for the root count. An instance factory that has not
            // run is not invoked here.
            foreach (var serviceType in serviceTypes)
            {
                // resolve for the root domain
                if (_instances.TryGetValue(serviceType, out var map)
                    && map.TryGetValue(Huid.Root, out var value) && value is IDomainLookup<TService> lookup)
                    return LifeTimeInstance.Constant(lookup);
            }

            // No root-level lookup was found, so a DomainServiceLookup over this container is
            // built.
            return new DomainServiceLookup<TService>(this);
        }

        #endregion

        /// <summary>
        /// Fails when the type has any registration, including the null marker.
        /// </summary>
        public bool RegisterService<TService>(Func<Huid, ILifeTimeInstance<TService>> factory)
            where TService : class
        {
            return _lifeTimeFactories.TryAdd(typeof(TService), factory);
        }

        #region Implementation of IDomainServiceContainer

        bool IDomainServiceContainer.RegisterService<TService>(Func<Huid, IDomainServiceLocator, TService> factory)
        {
            // Claims the type with a null marker first, so this fails if the type already has a
            // lifetime factory, an instance factory or registered instances.
            if (!_lifeTimeFactories.TryAdd(typeof(TService), null))
                return false;

            if (!_instanceFactories.TryAdd(typeof(TService), factory))
                return false;

            return true;
        }

        public bool RegisterService<TService>(Huid domain, TService instance)
            where TService : class
        {
            if (ReferenceEquals(instance, null))
                return false;

            // The null marker is accepted. Instances may be added for several domains and next to
            // an instance factory, but not next to a lifetime factory.
            if (!_lifeTimeFactories.TryAdd(typeof(TService), null) && _lifeTimeFactories[typeof(TService)] != null)
            {
                return false;
            }

            var map = _instances.GetOrAdd(typeof(TService), t => new ConcurrentDictionary<Huid, object>());
            // A second instance for the same domain returns false and the first one is kept.
            return map.TryAdd(domain, instance);
        }

        public bool DeregisterService<TService>()
            where TService : class
        {
            // Non-short-circuit | so all three maps are cleared. The result is true if any of them
            // held the type.
            return _lifeTimeFactories.TryRemove(typeof(TService), out _)
                   | _instanceFactories.TryRemove(typeof(TService), out _)
                   | _instances.TryRemove(typeof(TService), out _);
        }


        /// <summary>
        /// Wraps a lifetime instance and applies a conversion, recomputing it only when the wrapped
        /// instance changes by reference.
        /// </summary>
        internal class ConvertingLifeTimeInstance<TService> : ILifeTimeInstance<TService> where TService : class
        {
            private readonly ILifeTimeInstance<TService> _wrapped;
            private readonly Func<TService, TService> _conversion;
            private TService _cachedInstance;
            private TService _convertedInstance;

            public ConvertingLifeTimeInstance(ILifeTimeInstance<TService> lti, Func<TService, TService> conversion)
            {
                _wrapped = lti;
                _conversion = conversion;
            }

            public TService Instance
            {
                get
                {
                    // Example: the wrapped instance yields A and the conversion gives A'. While
                    // not dirty, A' is returned without reading the wrapped instance. Once dirty,
                    // the wrapped instance is read again: a result that is still A reuses A',
                    // while a new B is converted to B'.
                    if (_cachedInstance != null && !_wrapped.IsDirty)
                        return _convertedInstance;
                    var service = _wrapped.Instance;
                    if (!ReferenceEquals(service, _cachedInstance))
                    {
                        _cachedInstance = service;
                        _convertedInstance = _conversion(_cachedInstance);
                    }

                    return _convertedInstance;
                }
            }

            public bool IsDirty => _wrapped.IsDirty;

            object ILifeTimeInstance.Instance => Instance;

            public void Dispose()
            {
                _wrapped.Dispose();
            }
        }

        bool IDomainServiceContainer.ExtendService<TService>(Func<Huid, IDomainServiceLocator, TService, TService> factory)
        {
            if (_lifeTimeFactories.TryGetValue(typeof(TService), out var prevLifeTimeFactory)
                && prevLifeTimeFactory != null)
            {
                // Each call builds a fresh wrapper around the previous factory's result for that
                // domain. Extending twice nests the wrappers, so the later conversion is applied
                // to the earlier one's output.
                _lifeTimeFactories[typeof(TService)] = domain =>
                    new ConvertingLifeTimeInstance<TService>((ILifeTimeInstance<TService>) prevLifeTimeFactory(domain),
                        instance => factory(domain, this, instance));
                return true;
            }

            // A type registered only through RegisterService(domain, instance) has no instance
            // factory, so it is not extended and false is returned.
            if (_instanceFactories.TryGetValue(typeof(TService), out var prevInstanceFactory))
            {
                if (_instances.TryGetValue(typeof(TService), out var map))
                {
                    // Instances already built are converted and stored again, so domains resolved
                    // before the extension also see it.
                    var pairs = map.ToList();
                    map.Clear();
                    foreach (var pair in pairs)
                    {
                        map[pair.Key] = factory(pair.Key, this, (TService) pair.Value);
                    }
                }

                // Later resolutions run the previous factory, then pass its result through the
                // extension.
                _instanceFactories[typeof(TService)] =
                    (d, l) =>
                    {
                        var service = (TService) prevInstanceFactory(d, l);
                        return factory(d, l, service);
                    };
                return true;
            }

            return false;
        }

        /// <summary>
        /// Non-generic counterpart of the generic lifetime registration. It fails the same way when
        /// the type already has an entry, including a null marker.
        /// </summary>
        public bool RegisterService(Type type, Func<Huid, ILifeTimeInstance> factory)
        {
            return _lifeTimeFactories.TryAdd(type, factory);
        }

        #endregion
    }
}

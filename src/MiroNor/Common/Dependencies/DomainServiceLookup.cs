/*
 * Caches one service of a single type per domain id, fetched lazily from a domain-aware locator;
 * the object serves as its own lifetime instance.
 */
using System;
using System.Collections.Concurrent;
using MiroNor.Common.Extensions;
using MiroNor.Common.Interfaces;

namespace MiroNor.Common.Dependencies
{
    internal class DomainServiceLookup<TService> : ILifeTimeInstance<IDomainLookup<TService>>, IDomainLookup<TService>
        where TService : class
    {
        private readonly IDomainServiceLocator _serviceLocator;
        private readonly ConcurrentDictionary<Guid, ILifeTimeInstance<TService>> _instances =
            new ConcurrentDictionary<Guid, ILifeTimeInstance<TService>>();

        public DomainServiceLookup(IDomainServiceLocator serviceLocator)
        {
            _serviceLocator = serviceLocator;
        }

        public IDomainLookup<TService> Instance => this;

        public bool IsDirty { get; }

        object ILifeTimeInstance.Instance => this;

        public void Dispose()
        {
            // Disposes every cached instance, then empties the cache so a later lookup fetches
            // afresh from the locator.
            _instances.Values.ForEach(i => i.Dispose());
            _instances.Clear();
        }

        TService IDomainLookup<TService>.this[Guid domainId]
        {
            get
            {
                // The locator is asked only for ids not yet cached; the Guid is cast to Huid for
                // that call.
                var instance = _instances.GetOrAdd(domainId, id => _serviceLocator.GetService<TService>((Huid) id));
                return instance.Instance;
            }
        }
    }
}

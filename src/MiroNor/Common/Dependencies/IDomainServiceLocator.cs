using System.Collections.Generic;

namespace MiroNor.Common.Dependencies
{
    /// <summary>
    /// Locates services whose instances differ per domain.
    /// </summary>
    public interface IDomainServiceLocator
    {
        /// <summary>
        /// The same service type can give a different instance for each domain.
        /// </summary>
        ILifeTimeInstance<TService> GetService<TService>(Huid domain) where TService : class;

        /// <summary>
        /// Returns one handle per registered matching type, for that domain.
        /// </summary>
        IEnumerable<ILifeTimeInstance<TService>> GetServicesOfType<TService>(Huid domain) where TService : class;

        /// <summary>
        /// Gets a lookup that gives the instance of the service for any domain.
        /// </summary>
        ILifeTimeInstance<IDomainLookup<TService>> GetDomainLookup<TService>() where TService : class;
    }
}

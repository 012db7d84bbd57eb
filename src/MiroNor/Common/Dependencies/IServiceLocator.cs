using System.Collections.Generic;

namespace MiroNor.Common.Dependencies
{
    /// <summary>
    /// Locates the services of an application.
    /// </summary>
    public interface IServiceLocator
    {
        /// <summary>
        /// Gets the service registered for the given type; its instance is null if there is none.
        /// </summary>
        ILifeTimeInstance<TService> GetService<TService>() where TService : class;

        /// <summary>
        /// Gets all services registered for the given type or for types derived from it.
        /// </summary>
        IEnumerable<ILifeTimeInstance<TService>> GetServicesOfType<TService>() where TService : class;
    }
}

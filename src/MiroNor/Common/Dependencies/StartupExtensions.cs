using MiroNor.Common.Extensions;

namespace MiroNor.Common.Dependencies
{
    /// <summary>
    /// Extension method for the service locator avalaible at startup
    /// </summary>
    public static class StartupExtensions
    {
        /// <summary>
        /// Instantiates all services of type <see cref="IInstantiateAtStartup" /> and disposes them.
        /// This causes a call to <see cref="IInstantiateAtStartup.AtStartup" /> of all services.
        /// </summary>
        /// <param name="serviceLocator">The service locator.</param>
        public static void InstantiateDependenciesAtStartup(this IServiceLocator serviceLocator)
        {
            // Each service is created, touched and disposed before the next, so instantiation
            // alone must trigger AtStartup.
            foreach (ILifeTimeInstance<IInstantiateAtStartup> service in serviceLocator.GetServicesOfType<IInstantiateAtStartup>())
            {
                // using accepts null, and the null-conditional keeps a null entry from throwing
                // while reading Instance.
                using (service)
                {
                    (service?.Instance).Touch();
                }
            }
        }
    }
}

/*
 * Registers settings types with a service container so that resolving a settings type goes through
 * an observable obtained from the given Configuration.
 */
using System;
using MiroNor.Common.Dependencies;

namespace MiroNor.Common.Configuration
{
    public static class ServiceContainerExtensions
    {
        public static void RegisterConfigurationForTypes(this IServiceContainer @this, Configuration config, params Type[] configurationTypes)
        {
            foreach (var configurationType in configurationTypes)
            {
                // Closes the generic RegisterConfiguration over each type at runtime; a type that
                // breaks its constraints makes MakeGenericMethod throw.
                var registerMethod = typeof(ServiceContainerExtensions)
                    .GetMethod(nameof(RegisterConfiguration))
                    ?.MakeGenericMethod(configurationType);

                registerMethod?.Invoke(null, new object[] { @this, config });
            }
        }

        public static void RegisterConfiguration<TAppSettings>(this IServiceContainer @this, Configuration config) where TAppSettings : class, IAppSettings, new()
        {
            // The observable is fetched once, at registration, and every resolution wraps that
            // same observable.
            var observableSettings = config.Get<TAppSettings>();
            @this.RegisterService<TAppSettings>(() => LifeTimeInstance.Observable<TAppSettings>(observableSettings));
        }
    }
}

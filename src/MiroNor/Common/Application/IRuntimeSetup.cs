using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Dependencies;

namespace MiroNor.Common.Application
{
    /// <summary>
    /// The set-up of a running application: its own <see cref="IAppSetup"/>, the module set-ups it depends on and the
    /// platform's services; <see cref="Start"/> builds the services and initialises the modules, <see cref="Shutdown"/> ends them.
    /// </summary>
    public interface IRuntimeSetup
    {
        /// <summary>
        /// Gets the application's own set-up.
        /// </summary>
        [NotNull]
        IAppSetup Setup { get; }

        /// <summary>
        /// Gets the set-ups in the order they run: the dependencies in the order they were added, then <see cref="Setup"/>.
        /// </summary>
        [NotNull]
        IReadOnlyList<IAppSetup> Setups { get; }

        /// <summary>
        /// Adds a module set-up that registers and initialises before the ones added after it and before <see cref="Setup"/>.
        /// </summary>
        [NotNull]
        IRuntimeSetup DependsOn([NotNull] IAppSetup setup);

        /// <summary>
        /// Adds registrations of the platform (e.g. SetupAndroid); they run after every module registered its services,
        /// so they replace the modules' portable defaults.
        /// </summary>
        [NotNull]
        IRuntimeSetup WithPlatform([NotNull] Action<IServiceContainerBuilder> registerServices);

        /// <summary>
        /// Adds a step that runs on the complete registrations (e.g. to extend services), before the services are checked.
        /// </summary>
        [NotNull]
        IRuntimeSetup OnBeforeStartup([NotNull] Func<IServiceContainerBuilder, Task> action);

        /// <summary>
        /// Adds a step that runs after the modules are initialised and before the app is reported initialised; given
        /// any, they run instead of the default step, StartupPortable (templates, then services created at start-up).
        /// </summary>
        [NotNull]
        IRuntimeSetup OnStartup([NotNull] Func<IServiceLocator, CancellationToken, Task> action);

        /// <summary>
        /// Builds the services, checks the required ones, sets <see cref="Device.ServiceLocator.Instance"/> and initialises
        /// the modules; returns the service locator.
        /// </summary>
        [NotNull]
        Task<IServiceLocator> Start(CancellationToken cancellation = default);

        /// <summary>
        /// Shuts the modules down in the reverse order.
        /// </summary>
        [NotNull]
        Task Shutdown(CancellationToken cancellation = default);
    }
}

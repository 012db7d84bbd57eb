using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Dependencies;

namespace MiroNor.Common.Application
{
    /// <summary>
    /// The set-up of an application or module: the services it needs and registers, and its start and end.
    /// </summary>
    public interface IAppSetup
    {
        IAppDefinition Definition { get; }

        /// <summary>
        /// Gets the types of the services required by the set-up (registered by any module).
        /// </summary>
        IEnumerable<Type> RequiredServices { get; }

        /// <summary>
        /// Gets the types of the services demanded by the set-up.
        /// </summary>
        IEnumerable<Type> DemandedServices { get; }

        /// <summary>
        /// RuntimeSetup calls this for every set-up, in Setups order, before any Initialize.
        /// </summary>
        Task RegisterServices(IServiceContainerBuilder builder);

        /// <summary>
        /// Runs in Setups order after ServiceLocator.Instance is set.
        /// </summary>
        Task Initialize(IServiceLocator serviceLocator, CancellationToken cancellation = default);

        /// <summary>
        /// Runs in reverse Setups order.
        /// </summary>
        Task Shutdown(IServiceLocator serviceLocator, CancellationToken cancellation = default);
    }
}

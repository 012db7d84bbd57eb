/*
 * Defines an abstract base for application setups that carry a typed configuration. The base keeps
 * another setup and forwards Config, Definition and WithConfig to it, while derived classes supply
 * the service lists and the register, initialize and shutdown steps. When built from an app
 * definition, it wraps a private default setup that only stores the definition and config and
 * completes every lifecycle call at once. WithConfig writes into the wrapped setup but returns
 * this instance, so chained calls keep the derived type.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Application
{
    public abstract class AppSetupWithConfig<TConfig> : IAppSetupBasedOnAnotherSetup, IAppSetupWithConfig<TConfig>
    {
        /// <summary>
        /// Holds the configuration and definition; this class keeps no copy of either and reads
        /// them through this field on every access.
        /// </summary>
        private readonly IAppSetupWithConfig<TConfig> _baseSetup;
        public abstract IEnumerable<Type> RequiredServices { get; }
        public abstract IEnumerable<Type> DemandedServices { get; }
        public abstract Task RegisterServices(IServiceContainerBuilder builder);
        public abstract Task Initialize(IServiceLocator serviceLocator, CancellationToken cancellation = default);
        public abstract Task Shutdown(IServiceLocator serviceLocator, CancellationToken cancellation = default);

        /// <summary>
        /// The null check runs inside the constructor chaining, so a missing definition fails
        /// before the default base setup is created.
        /// </summary>
        protected AppSetupWithConfig(IAppDefinition appDefinition) :
            this (new DefaultAppSetupWithConfig(appDefinition ?? throw new ArgumentNullException(nameof(appDefinition))))
        {
        }
        
        protected AppSetupWithConfig(IAppSetupWithConfig<TConfig> baseSetup)
        {
            _baseSetup = baseSetup ?? throw new ArgumentNullException(nameof(baseSetup));
        }

        public IAppSetup BasedOn => _baseSetup;
        public TConfig Config => _baseSetup.Config;
        /// <summary>
        /// Reached through BasedOn, which is the same object as the wrapped setup.
        /// </summary>
        public IAppDefinition Definition => BasedOn.Definition;

        public IAppSetupWithConfig<TConfig> WithConfig(TConfig config)
        {
            // The wrapped setup's own return value is discarded so that callers keep working with
            // the derived setup.
            _baseSetup.WithConfig(config);
            return this;
        }

        private class DefaultAppSetupWithConfig : IAppSetupWithConfig<TConfig>
        {
            public DefaultAppSetupWithConfig(IAppDefinition appDefinition)
            {
                Definition = appDefinition;
            }
            
            public IAppDefinition Definition { get; }
            /// <summary>
            /// Both service lists are reported as null, not as empty sequences.
            /// </summary>
            public IEnumerable<Type> RequiredServices => null;
            public IEnumerable<Type> DemandedServices => null;
            /// <summary>
            /// Stays at the default for TConfig until WithConfig is called.
            /// </summary>
            public TConfig Config { get; private set; }

            public IAppSetupWithConfig<TConfig> WithConfig(TConfig config)
            {
                Config = config;
                return this;
            }

            public Task RegisterServices(IServiceContainerBuilder builder)
            {
                return TaskEx.Completed;
            }

            public Task Initialize(IServiceLocator serviceLocator, CancellationToken cancellation = default)
            {
                return TaskEx.Completed;
            }

            public Task Shutdown(IServiceLocator serviceLocator, CancellationToken cancellation = default)
            {
                return TaskEx.Completed;
            }
        }
    }
}

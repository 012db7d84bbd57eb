/*
 * Registers the configuration module with the application host through the static Setup, an
 * AppSetup bound to a new Application definition. The host must supply the two services listed in
 * RequiredServices. Initialize then resolves both and registers a state provider that reports the
 * persisted remote settings hash. Service registration, initialization and shutdown all finish
 * synchronously and return an already completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Application;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Device;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Configuration
{
    public sealed class Application : IAppDefinition
    {
        public const string Key = "Commmon.Configuration";

        public string ApplicationKey => Key;


        /// <summary>
        /// A single shared setup instance, created once when the class is first used; its
        /// Definition is the Application created here.
        /// </summary>
        public static IAppSetup Setup { get; } = new AppSetup(new Application());

        private class AppSetup : IAppSetup
        {
            /// <summary>
            /// Reports one state entry, "RemoteSettingsHash", as a string-typed value, whatever the
            /// detailed flag says. GetAppState is an iterator, so the hash is read from the
            /// settings manager each time the result is enumerated, not when the provider is
            /// registered, and it therefore reflects the latest persisted value.
            /// </summary>
            private class SettingsHashAppStateProvider : IAppStateProvider
            {
                private readonly ISettingsManager _settingsManager;

                public SettingsHashAppStateProvider(ISettingsManager settingsManager)
                {
                    _settingsManager = settingsManager;
                }

                public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, Parameters.ITypedValue>> GetAppState(bool detailed = false)
                {
                    var remoteSettingsHash = _settingsManager.GetPersistedRemoteSettingsHash();
                    yield return new System.Collections.Generic.KeyValuePair<string, Parameters.ITypedValue>("RemoteSettingsHash", new Parameters.SimpleTypedValue(Parameters.ValueTypes.String, remoteSettingsHash));
                }
            }

            /// <summary>
            /// Both services are resolved in RegisterRegistrationParameters, so they must be
            /// available before Initialize runs.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Type> RequiredServices { get; } = new[]
            {
                typeof(IAppStateRegistrations),
                typeof(ISettingsManager)
            };

            public AppSetup(IAppDefinition appDefinition)
            {
                Definition = appDefinition;
            }

            public IAppDefinition Definition { get; }

            public System.Collections.Generic.IEnumerable<Type> DemandedServices { get; }

            /// <summary>
            /// Registration happens synchronously before the completed task is returned; the
            /// cancellation token is not consulted.
            /// </summary>
            public Task Initialize(IServiceLocator serviceLocator, CancellationToken cancellation = new CancellationToken())
            {
                RegisterRegistrationParameters(serviceLocator);
                return TaskEx.Completed;
            }

            public Task RegisterServices(IServiceContainerBuilder builder)
            {
                builder.SetupPortable();
                return TaskEx.Completed;
            }

            public Task Shutdown(IServiceLocator serviceLocator, CancellationToken cancellation = new CancellationToken())
            {
                return TaskEx.Completed;
            }

            /// <summary>
            /// GetService returns disposable handles whose Instance holds the service. The handles
            /// are disposed after Register returns, while the provider keeps its own reference to
            /// the settings manager.
            /// </summary>
            private void RegisterRegistrationParameters(IServiceLocator locator)
            {
                using (var managerInstance = locator.GetService<ISettingsManager>())
                using (var registrations = locator.GetService<IAppStateRegistrations>())
                {
                    var settingsManager = managerInstance.Instance;
                    var registrationParams = registrations.Instance;
                    var provider = new SettingsHashAppStateProvider(settingsManager);
                    registrationParams.Register(provider);
                }
            }
        }
    }
}

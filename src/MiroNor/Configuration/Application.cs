/*
 * Defines the application keyed "Configuration" and supplies its setup: the services it needs, how
 * it registers them and what it does on start. Registration wires an async SQLite connection, a
 * SQLite data store, and a layered settings configuration built from factory, remote and local
 * stores. It also registers a settings manager over that configuration and data store. On
 * initialize it adds a clear action to the sign-in clearer, which wipes the cached remote
 * settings, their hash and the resolved URIs. Shutdown does no work.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.Portable;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Configuration;
using MiroNor.Common.Device;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Notifiers;
using MiroNor.Common.SQLite;
using MiroNor.Common.SQLite.Async;
using ISQLiteConnection = MiroNor.Common.SQLite.Async.ISQLiteConnection;
using MiroNor.Common.Timing;
using MiroNor.Configuration.API.Runtime;
using SettingsConfiguration = MiroNor.Common.Configuration.Configuration;

namespace MiroNor.Configuration
{
    public class Application : IAppDefinition
    {
        #region Overrides of IAppDefinition

        public string ApplicationKey => "Configuration";

        #endregion

        /// <summary>
        /// One shared setup, built once, with a new Application as its definition.
        /// </summary>
        public static IAppSetup Setup { get; } = new AppSetup(new Application());

        private class AppSetup : IAppSetup
        {
            public AppSetup(IAppDefinition appDefinition)
            {
                Definition = appDefinition;
            }

            /// <summary>
            /// Declared as required. The last four are registered by RegisterConfiguration itself,
            /// and the rest must come from elsewhere.
            /// </summary>
            private static readonly Type[] RequiredServiceTypes =
            {
                typeof(IAppDefinition),
                typeof(IAppVersion),
                typeof(IAppLifetime),
                typeof(IClock),
                typeof(IWebApiClient),
                typeof(IDeviceManager),
                typeof(IDnsDiscovery),
                typeof(IBackgroundThread),
                typeof(ISQLiteProvider),
                typeof(INotifier),
                typeof(IRegistrar),
                typeof(IClearSignInInfo),

                typeof(SettingsConfiguration),
                typeof(FactorySettingsStore),
                typeof(RemoteSettingsStore),
                typeof(LocalSettingsStore),
            };

            #region Overrides of IAppSetup

            public IAppDefinition Definition { get; }

            public IEnumerable<Type> RequiredServices { get; } = RequiredServiceTypes;
            public IEnumerable<Type> DemandedServices { get; }

            /// <summary>
            /// Both helpers pass factory delegates to the builder, except for one ready-made
            /// FactorySettingsStore.
            /// </summary>
            public Task RegisterServices(IServiceContainerBuilder builder)
            {
                // SQLite Connection
                RegisterSQLiteConnection(builder);
                // Remote Setting
                RegisterConfiguration(builder);

                return Task.CompletedTask;
            }

            public Task Initialize(IServiceLocator serviceLocator, CancellationToken cancellation = default)
            {
                ConfigureClearSignInInfo(serviceLocator);

                return Task.CompletedTask;
            }

            public Task Shutdown(IServiceLocator serviceLocator, CancellationToken cancellation = default)
            {
                return Task.CompletedTask;
            }

            #endregion

            private static void RegisterSQLiteConnection(IServiceContainerBuilder builder)
            {
                builder.RegisterService<ISQLiteConnection>(locator =>
                {
                    var sqliteProvider = locator.GetService<ISQLiteProvider>();
                    var backgroundThread = locator.GetService<IBackgroundThread>();

                    // Each connection comes from the provider with the background thread instance
                    // passed in.
                    return sqliteProvider.Instance.GetAsyncConnection(backgroundThread.Instance);
                });
            }

            private static void RegisterConfiguration(IServiceContainerBuilder builder)
            {
                builder.RegisterService(locator =>
                {
                    // Three stores are added as layers ranked First, Second and Third:
                    // FactorySettingsStore, RemoteSettingsStore and LocalSettingsStore. Each store
                    // is fetched inside a delegate, so this factory does not itself resolve
                    // RemoteSettingsStore. That matters because RemoteSettingsStore's own factory
                    // asks for ISettingsManager, which is built from this configuration.
                    var configuration = new SettingsConfiguration();
                    configuration.AddProvider(() => locator.GetService<FactorySettingsStore>().Instance,
                        SettingsConfiguration.Class.First);
                    configuration.AddProvider(() => locator.GetService<RemoteSettingsStore>().Instance,
                        SettingsConfiguration.Class.Second);
                    configuration.AddProvider(() => locator.GetService<LocalSettingsStore>().Instance,
                        SettingsConfiguration.Class.Third);
                    return configuration;
                });
                // The one configuration object is exposed through its read, mutable, loader and
                // persistor interfaces, so all four views share its state.
                builder.RegisterService<ISettingsStore>(locator => locator.GetService<SettingsConfiguration>().Instance);
                builder.RegisterService<IMutableSettingsStore>(locator => locator.GetService<SettingsConfiguration>().Instance);
                builder.RegisterService<ISettingsLoader>(locator => locator.GetService<SettingsConfiguration>().Instance);
                builder.RegisterService<ISettingsPersistor>(locator => locator.GetService<SettingsConfiguration>().Instance);
                // Settings data goes to SQLite through the async connection, and the clock is
                // passed in as well.
                builder.RegisterService<IDataStore>(locator =>
                    new SQLiteDataStore(locator.GetService<ISQLiteConnection>().Instance,
                        locator.GetService<IClock>().Instance));
                // The manager combines the configuration's mutable, load and persist views with
                // the SQLite data store. The extension methods keep the remote settings, hash and
                // resolved URIs through it.
                builder.RegisterService<ISettingsManager>(locator =>
                    new SettingsManager(locator.GetService<IMutableSettingsStore>().Instance,
                        locator.GetService<ISettingsLoader>().Instance,
                        locator.GetService<ISettingsPersistor>().Instance,
                        locator.GetService<IDataStore>().Instance));
                builder.RegisterService<IBaseSettings>(locator =>
                    new BaseSettings(locator.GetService<ISettingsStore>().Instance));
                // Registered as a ready instance, while the other stores are built by factory
                // delegates.
                builder.RegisterService(new FactorySettingsStore());
                builder.RegisterService(locator =>
                {
                    // Each using releases its service handle when this factory returns; only the
                    // Instance values live on inside the store.
                    using var webApiClientInstance = locator.GetService<IWebApiClient>();
                    using var deviceManager = locator.GetService<IDeviceManager>();
                    using var definition = locator.GetService<IAppDefinition>();
                    using var appVersion = locator.GetService<IAppVersion>();
                    using var dnsDiscovery = locator.GetService<IDnsDiscovery>();
                    using var settingsManager = locator.GetService<ISettingsManager>();
                    using var notifier = locator.GetService<INotifier>();
                    using var registrar = locator.GetService<IRegistrar>();
                    using var clock = locator.GetService<IClock>();
                    using var lifetime = locator.GetService<IAppLifetime>();
                    var webApiClient = webApiClientInstance.Instance;
                    // The web API client reaches the store through a delegate over the captured
                    // instance.
                    return new RemoteSettingsStore(() => webApiClient,
                        new LocalNetworkSettingsUriResolver(deviceManager.Instance, dnsDiscovery.Instance,
                            string.Empty, null),
                        settingsManager.Instance, definition.Instance, appVersion.Instance,
                        deviceManager.Instance.Platform, notifier.Instance, registrar.Instance,
                        clock.Instance, lifetime.Instance);
                });
                // Local settings use the same SQLite-backed data store as the settings manager.
                builder.RegisterService(locator =>
                    new LocalSettingsStore(locator.GetService<IDataStore>().Instance));
            }

            private static void ConfigureClearSignInInfo(IServiceLocator serviceLocator)
            {
                // The manager instance is taken out before the handles are disposed at method end,
                // and the clear action captures that instance rather than the handle.
                using var settingsManagerInstance = serviceLocator.GetService<ISettingsManager>();
                using var clearSignInInfoInstance = serviceLocator.GetService<IClearSignInInfo>();
                var settingsManager = settingsManagerInstance.Instance;
                // The deletes run one after another, each awaited before the next, and
                // ConfigureAwait(false) keeps them off any captured context. If one throws, the
                // later ones do not run.
                clearSignInInfoInstance.Instance.AddClearAction(async () =>
                {
                    await settingsManager.DeleteRemoteSettingsAsync().ConfigureAwait(false);
                    await settingsManager.DeleteRemoteSettingsHashAsync().ConfigureAwait(false);
                    await settingsManager.DeleteSettingsResolvedUrisAsync().ConfigureAwait(false);
                });
            }
        }
    }
}

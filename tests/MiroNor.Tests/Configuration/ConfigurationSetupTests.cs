/*
 * Starts the runtime through RuntimeSetup with the common application, common configuration and
 * configuration set-ups, with one Phone object registered for every platform service. It then
 * drives the settings manager through an unauthenticated load from the in-process server and a
 * persist. It checks the typed settings that result and the remote settings hash reported as app
 * state. Finally it clears that hash through the sign-out clear actions. The class joins the
 * runtime collection, so it does not run in parallel with other tests in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.Portable;
using MiroNor.Common.Application;
using MiroNor.Common.Configuration;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Device;
using MiroNor.Common.Device.Enums;
using MiroNor.Common.Device.Models;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Parameters;
using MiroNor.Common.SQLite;
using MiroNor.Tests.TestSupport;
using Xunit;
using AuthSettings = MiroNor.Authorization.Portable.Settings;
using ISQLiteConnection = MiroNor.Common.SQLite.Async.ISQLiteConnection;

namespace MiroNor.Tests.Configuration
{
    /// <summary>007's and 016's set-ups started by RuntimeSetup with the common set-up, as the app joins them.</summary>
    [Collection(RuntimeCollection.Name)]
    public class ConfigurationSetupTests
    {
        [Fact]
        public async Task TheSetupsWireSettingsThatLoadFromTheServerReportTheirHashAndAreClearedAtSignOut()
        {
            // Reset runs here and in the finally block, so the run starts and ends with no
            // registrations left in the locator.
            ServiceLocatorReset.Reset();
            using var standIn = new ConfigurationStandIn();
            // Each run uses its own database file in the temp folder, which is deleted at the end.
            var phone = new Phone(Path.Combine(Path.GetTempPath(), $"mironor-k1-{Guid.NewGuid():N}.db3"));
            // Each DependsOn adds a set-up, and WithPlatform registers the services those set-ups
            // resolve from the platform.
            var runtime = RuntimeSetup.For(new App())
                .DependsOn(MiroNor.Common.Application.Application.Setup)
                .DependsOn(MiroNor.Common.Configuration.Application.Setup)
                .DependsOn(MiroNor.Configuration.Application.Setup)
                .WithPlatform(builder =>
                {
                    // Routing through standIn.Handler keeps the server calls in process.
                    builder.RegisterService<IWebApiClient>(new WebApiClient(standIn.Handler));
                    builder.RegisterService<IAppVersion>(new AppVersion("1.2.0"));
                    // The same Phone object serves every device, storage, sign-out and app-state
                    // interface.
                    builder.RegisterService<IDeviceManager>(phone);
                    builder.RegisterService<IDnsDiscovery>(phone);
                    builder.RegisterService<IWifiManager>(phone);
                    builder.RegisterService<IPowerManager>(phone);
                    builder.RegisterService<ISQLiteProvider>(phone);
                    builder.RegisterService<IClearSignInInfo>(phone);
                    builder.RegisterService<IAppStateRegistrations>(phone);
                });
            IServiceLocator locator = null;
            try
            {
                // The timeout makes a hung start fail the test instead of blocking it.
                locator = await runtime.Start().WaitAsync(TimeSpan.FromSeconds(10));
                var manager = locator.GetService<ISettingsManager>().Instance;

                // The load takes the company id and server base, and Persist then writes the
                // result to the database.
                await manager.LoadUnauthenticated("acme", "http://config.test");
                await manager.Persist();

                Assert.Equal("acme", locator.GetService<IBaseSettings>().Instance.Cid);
                // Served computes what the server gives for this section and key, which the typed
                // AuthSettings must match.
                Assert.Equal(standIn.Served("Auth", "SignInUri", "http://config.test"), locator.GetService<ISettingsStore>().Instance.Get<AuthSettings>().Value.SignInUri);
                // ToDictionary throws if two providers report the same key.
                var state = locator.GetService<IAppStateRegistrations>().Instance.GetAppState().ToDictionary(p => p.Key, p => p.Value.Value);
                // The reported hash is the quoted ETag text, so it starts with a double quote.
                Assert.StartsWith("\"", (string)state["RemoteSettingsHash"]);
                Assert.Equal(manager.GetPersistedRemoteSettingsHash(), state["RemoteSettingsHash"]);

                // Running the registered clear actions mimics sign-out and must remove the
                // persisted hash.
                foreach (var clear in phone.ClearActions)
                    await clear();
                Assert.Null(manager.GetPersistedRemoteSettingsHash());

                await runtime.Shutdown();
            }
            finally
            {
                ServiceLocatorReset.Reset();
                // locator is null if Start failed, and the connection is disposed before its file
                // is deleted.
                locator?.GetService<ISQLiteConnection>().Instance.Dispose();
                File.Delete(phone.GetDatabasePath());
            }
        }

        /// <summary>The app's own set-up as far as these need it: it registers its definition (the Notification.Receiver app).</summary>
        private sealed class App : IAppSetup
        {
            /// <summary>
            /// The definition is the application object of the NotificationReceiver portable
            /// assembly.
            /// </summary>
            public IAppDefinition Definition { get; } = new MiroNor.NotificationReceiver.Portable.Application();
            public IEnumerable<Type> RequiredServices => Enumerable.Empty<Type>();
            public IEnumerable<Type> DemandedServices => Enumerable.Empty<Type>();

            public Task RegisterServices(IServiceContainerBuilder builder)
            {
                // The registration makes the definition available to the set-ups it depends on.
                builder.RegisterService(Definition);
                return Task.CompletedTask;
            }

            /// <summary>
            /// Initialization and shutdown have nothing to do here.
            /// </summary>
            public Task Initialize(IServiceLocator serviceLocator, CancellationToken cancellation = default) => Task.CompletedTask;
            public Task Shutdown(IServiceLocator serviceLocator, CancellationToken cancellation = default) => Task.CompletedTask;
        }

        /// <summary>
        /// What the phone's platform (and 019, for the app state) registers for these set-ups: on Wi-Fi, no DNS discovery,
        /// a database file.
        /// </summary>
        private sealed class Phone : IDeviceManager, IDnsDiscovery, IWifiManager, IPowerManager, ISQLiteProvider, IClearSignInInfo, IAppStateRegistrations
        {
            private readonly string _path;
            private readonly List<IAppStateProvider> _providers = new List<IAppStateProvider>();
            /// <summary>
            /// This is public so the test can run the clear actions itself; pre-clear and
            /// post-clear actions are discarded.
            /// </summary>
            public readonly List<Func<Task>> ClearActions = new List<Func<Task>>();

            public Phone(string path) => _path = path;

            public string GetId() => "phone-1";
            public string Name => "Phone";
            public OperatingSystems Platform => OperatingSystems.Android;
            /// <summary>
            /// The device answers are fixed: connected to Wi-Fi, no DNS host name, not plugged in,
            /// full battery; the events ignore subscribers.
            /// </summary>
            public NetworkType GetConnectedNetworkType() => NetworkType.Wifi;
            public string GetHostName(string name) => null;
            public event Action<WifiState> StateChanged { add { } remove { } }
            public WifiState GetState() => WifiState.Connected;
            public WifiConnectionInfo GetConnectionInfo() => new WifiConnectionInfo { SSID = "office", IPv4 = "10.1.2.3" };
            public Task<IEnumerable<WifiNetworkInfo>> GetAvailableNetworks(TimeSpan timeout) => Task.FromResult(Enumerable.Empty<WifiNetworkInfo>());
            public event Action Plugged { add { } remove { } }
            public event Action Unplugged { add { } remove { } }
            public bool IsPlugged() => false;
            public double GetBatteryLevel() => 1;
            public string GetDatabasePath() => _path;
            public void AddPreClearAction(Func<Task> preClearTask) { }
            public void AddClearAction(Func<Task> clearTask) => ClearActions.Add(clearTask);
            public void AddPostClearAction(Func<Task> postClearTask) { }
            public void Register(IAppStateProvider provider) => _providers.Add(provider);
            public void Unregister(IAppStateProvider provider) => _providers.Remove(provider);
            /// <summary>
            /// ToList takes a snapshot of every provider's entries at the time of the call.
            /// </summary>
            public IEnumerable<KeyValuePair<string, ITypedValue>> GetAppState(bool detailed = true) => _providers.SelectMany(p => p.GetAppState(detailed)).ToList();
            /// <summary>
            /// Nothing is held open here; the database file is deleted by the test.
            /// </summary>
            public void Dispose() { }
        }
    }
}

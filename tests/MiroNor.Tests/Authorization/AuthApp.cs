/*
 * Sets up both ends of the authorization tests. StandIns runs the configuration and authorization
 * servers in one in-process host with their own test clock, and AuthApp starts the app's runtime
 * against a platform of fakes and a SQLite file. A test creates StandIns first so the sign-in name
 * can point at its base address, then starts an AuthApp, and disposes both through using. The two
 * clocks are separate, so a test can age a token at the server without aging it in the app.
 * StartAsync and StopAsync reset the shared service locator, so only one app may run at a time;
 * the test classes sit in one xUnit collection, which xUnit runs serially.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Portable;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Device;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Dialogs;
using MiroNor.Common.Interfaces.Dialogs;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;
using MiroNor.Common.SQLite;
using MiroNor.Common.Test;
using MiroNor.Common.Timing;
using MiroNor.Servers;
using MiroNor.Servers.Authorization;
using MiroNor.Servers.Configuration;
using MiroNor.Tests.Portable;
using MiroNor.Tests.TestSupport;
using ISQLiteConnection = MiroNor.Common.SQLite.Async.ISQLiteConnection;

namespace MiroNor.Tests.Authorization
{
    /// <summary>The configuration and authorization servers on a free port of this machine, with a test clock.</summary>
    internal sealed class StandIns : IDisposable
    {
        /// <summary>
        /// The property initializers for Clock and Host run before this body, so both exist when
        /// the servers are added. The authorization server shares this Clock, and access tokens
        /// last one hour unless a lifetime is passed.
        /// </summary>
        public StandIns(TimeSpan? accessTokenLifetime = null)
        {
            Configuration = ConfigurationServer.AddTo(Host);
            Authorization = AuthorizationServer.AddTo(Host, new AuthorizationServerOptions { Clock = Clock, AccessTokenLifetime = accessTokenLifetime ?? TimeSpan.FromHours(1) });
            // Started only after both servers have been added to it.
            Host.Start(0);
        }

        /// <summary>
        /// The server side's own clock, separate from AuthApp.Clock; tests fast-forward it to
        /// expire tokens at the server only.
        /// </summary>
        public TestClock Clock { get; } = new TestClock(DateTime.UtcNow);
        public ServerHost Host { get; } = new ServerHost();
        public ConfigurationServer Configuration { get; }
        public AuthorizationServer Authorization { get; }

        /// <summary>The name a user types: user@cid=>host, the host being this server.</summary>
        public string SignInName(string userAtCid) => userAtCid + "=>" + Host.BaseAddress.AbsoluteUri.TrimEnd('/');

        /// <summary>
        /// Resolves DefaultPath + "/" + path against the base address, so Url("signout") gives the
        /// server's sign-out address that SignInTests compares with the settings.
        /// </summary>
        public string Url(string path) => new Uri(Host.BaseAddress, AuthorizationServerOptions.DefaultPath + "/" + path).AbsoluteUri;

        /// <summary>
        /// Only the host is disposed; both servers were added to it.
        /// </summary>
        public void Dispose() => Host.Dispose();
    }

    /// <summary>
    /// The app side: RuntimeSetup with 004's set-up and the set-ups it depends on (012 Common, 007 and 016 Configuration)
    /// and a platform of fakes in the place of the Android one (008); SQLite on a temp file (kept for a later start).
    /// </summary>
    internal sealed class AuthApp : IDisposable
    {
        /// <summary>
        /// Upper bound for every awaited start, stop and service call in these tests, so a hang
        /// fails the test after ten seconds instead of blocking it.
        /// </summary>
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// True when StartAsync got no path and a new one was made; only then does Dispose delete
        /// the file, so a path handed in by a test is left for its creator.
        /// </summary>
        private readonly bool _ownsDatabase;

        private AuthApp(string databasePath)
        {
            _ownsDatabase = databasePath == null;
            DatabasePath = databasePath ?? PortableRuntime.NewDatabasePath();
        }

        public string DatabasePath { get; }
        /// <summary>
        /// Registered as IClock in RegisterPlatform, so the app reads this time and not
        /// StandIns.Clock.
        /// </summary>
        public TestClock Clock { get; } = new TestClock(DateTime.UtcNow);
        public SnackBar SnackBar { get; } = new SnackBar();
        public IRuntimeSetup Runtime { get; private set; }
        public IServiceLocator Locator { get; private set; }
        public ISettings Settings => Get<ISettings>();
        public IAuthorizationService Service => Get<IAuthorizationService>();

        /// <summary>
        /// Resolves through the current Locator, so it throws once StopAsync has set Locator to
        /// null; Settings and Service go through here too.
        /// </summary>
        public T Get<T>() where T : class => Locator.GetService<T>().Instance;

        /// <summary>
        /// Resets the shared service locator first, as StopAsync does at its end, then composes the
        /// authorization set-up with the set-ups it depends on and the fake platform.
        /// </summary>
        public static async Task<AuthApp> StartAsync(string databasePath = null)
        {
            ServiceLocatorReset.Reset();
            var app = new AuthApp(databasePath);
            // RegisterPlatform runs on an instance whose constructor has already set DatabasePath
            // and Clock.
            app.Runtime = RuntimeSetup.For(MiroNor.Authorization.Portable.Application.Setup)
                .DependsOn(MiroNor.Common.Application.Application.Setup)
                .DependsOn(MiroNor.Common.Configuration.Application.Setup)
                .DependsOn(MiroNor.Configuration.Application.Setup)
                .WithPlatform(app.RegisterPlatform);
            // WaitAsync throws a TimeoutException if the start takes longer than Wait.
            app.Locator = await app.Runtime.Start().WaitAsync(Wait);
            return app;
        }

        /// <summary>Stops the app, keeping its database for a later start.</summary>
        public async Task StopAsync()
        {
            // Order matters: the SQLite connection is fetched through Locator, so it must be
            // disposed after shutdown but before the locator is reset and Locator cleared.
            await Runtime.Shutdown().WaitAsync(Wait);
            Get<ISQLiteConnection>().Dispose();
            ServiceLocatorReset.Reset();
            Locator = null;
        }

        /// <summary>
        /// Stops only a running app (Locator is null after StopAsync), blocking up to Wait, then
        /// deletes the database file only if this app made its path.
        /// </summary>
        public void Dispose()
        {
            if (Locator != null)
                StopAsync().Wait(Wait);
            if (_ownsDatabase)
                File.Delete(DatabasePath);
        }

        /// <summary>
        /// Each platform interface gets a fake or a fixed value: the app's clock, a fixed app
        /// definition and version, a real web client, a new Phone for each of four interfaces, a
        /// fake Wi-Fi manager, a test dialog, the database file and the recording SnackBar.
        /// </summary>
        private void RegisterPlatform(IServiceContainerBuilder builder)
        {
            builder.RegisterService<IClock>(Clock);
            builder.RegisterService<IAppDefinition>(new MiroNor.NotificationReceiver.Portable.Application());
            builder.RegisterService<IAppVersion>(new AppVersion("1.2.0"));
            builder.RegisterService<IWebApiClient>(new WebApiClient());
            builder.RegisterService<IDeviceManager>(new Phone());
            builder.RegisterService<IDnsDiscovery>(new Phone());
            builder.RegisterService<IWifiManager>(new FakeWifiManager());
            builder.RegisterService<IDialogFeature>(new TestDialog());
            // TempDatabase gets DatabasePath, so a later app started with the same path opens the
            // same file.
            builder.RegisterService<ISQLiteProvider>(new TempDatabase(DatabasePath));
            builder.RegisterService<IUIThread>(new Phone());
            // The same instance as the SnackBar property, so tests can read what was notified.
            builder.RegisterService<ISnackBarNotifier>(SnackBar);
            builder.RegisterService<ITermsAndConditionsDialog>(new Phone());
        }

        /// <summary>
        /// Answers with fixed values: an Android phone on Wi-Fi with the id phone-1.
        /// </summary>
        private sealed class Phone : IDeviceManager, IDnsDiscovery, IUIThread, ITermsAndConditionsDialog
        {
            public string Name => "test phone";
            public OperatingSystems Platform => OperatingSystems.Android;
            public string GetId() => "phone-1";
            public NetworkType GetConnectedNetworkType() => NetworkType.WiFi;
            /// <summary>
            /// Null for every name, so DNS discovery never yields a host.
            /// </summary>
            public string GetHostName(string name) => null;
            /// <summary>
            /// Runs UI work on a pool task without waiting, so Run returns before the action ends
            /// and its exceptions do not reach the caller.
            /// </summary>
            public void Run(Action action) => Task.Run(action);
            /// <summary>
            /// Throws so that any test reaching the terms dialog fails.
            /// </summary>
            public void Show(ConfirmationDialogOptions options) => throw new InvalidOperationException("no terms dialog is expected");
        }
    }

    /// <summary>The snack bar: records its messages.</summary>
    internal sealed class SnackBar : ISnackBarNotifier
    {
        /// <summary>
        /// A concurrent queue, since Phone.Run moves UI work onto pool threads that may notify
        /// while a test reads.
        /// </summary>
        public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();

        public Task Notify(string message)
        {
            Messages.Enqueue(message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The notification overloads record only the Title; Withdraw leaves recorded messages in
        /// place.
        /// </summary>
        public void Notify(INotification notification, Func<Task<bool>> resolve) => Messages.Enqueue(notification.Title);
        public void Notify(IResolvableNotification notification) => Messages.Enqueue(notification.Title);
        public void Notify(IResolvableNotification notification, DateTime? scheduledTime = null) => Messages.Enqueue(notification.Title);
        public void Withdraw(IResolvableNotification notification) { }
    }
}

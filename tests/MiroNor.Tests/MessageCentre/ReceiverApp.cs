/*
 * Hosts the MessageCentre server in-process and wires the notification receiver's services against
 * it for tests. The private constructor starts the server, fills the receiver settings, and
 * registers platform services into one locator. StartAsync lets the application set-up register
 * its own services into that same locator. It then resolves the channels and the provider, hands
 * the provider its receivers and senders, and starts it. Dispose undoes these steps in reverse: it
 * stops the provider, disposes the server, closes the database connection and then deletes the
 * database file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Configuration;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Device;
using MiroNor.Common.Log;
using MiroNor.Common.Net.Http;
using MiroNor.Common.SQLite;
using MiroNor.Common.Timing;
using MiroNor.MessageCentre.API.Runtime;
using MiroNor.MessageCentre.Common.Model;
using MiroNor.NotificationReceiver.Portable;
using MiroNor.NotificationReceiver.Portable.Common;
using MiroNor.NotificationReceiver.Portable.Communication;
using MiroNor.Servers;
using MiroNor.Servers.MessageCentre;
using MiroNor.Tests.Portable;
using ISQLiteConnection = MiroNor.Common.SQLite.Async.ISQLiteConnection;
using ReceiverSettings = MiroNor.NotificationReceiver.Portable.Settings.Settings;

namespace MiroNor.Tests.MessageCentre
{
    /// <summary>
    /// The MessageCentre server on a free port, and the app's notification side as 022's set-up registers it
    /// (NotificationReceiver.Portable.Application.Setup(): data provider, MessageCentre client, notification service,
    /// settings, channels, provider) in a container with only the services these tests need (a full start needs the
    /// Android platform); SQLite on a temp file; a clock 20 times faster than real time (the provider handles one
    /// message per second). Started as the BackgroundService starts it: channels' receivers and senders, then Start.
    /// </summary>
    internal sealed class ReceiverApp : IDisposable
    {
        /// <summary>
        /// Upper bound for each awaited start, stop and set-up step. WaitAsync throws
        /// TimeoutException past it, while the plain Wait in Dispose just stops waiting and returns
        /// false.
        /// </summary>
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        private readonly SimpleServiceLocator _locator = new SimpleServiceLocator();
        /// <summary>
        /// Path of the SQLite file that the registered connection opens. Dispose deletes it only
        /// after disposing that connection.
        /// </summary>
        private readonly string _databasePath = PortableRuntime.NewDatabasePath();

        private ReceiverApp(ReceiverTypes receivers, Action<ReceiverSettings> configure, IClock clock)
        {
            Host = new ServerHost();
            // Registrations comes from an auto-property initializer, which runs before this
            // constructor body, so it already exists when the server is given it.
            MessageCentreServer.AddTo(Host, Registrations);
            // Port 0 leaves the port choice to the host. The settings below read the resulting
            // address from Host.BaseAddress, so they must come after Start.
            Host.Start(0);

            var store = new InMemorySettingsStore();
            var settings = store.Get<ReceiverSettings>().Value;
            settings.NotificationCentreUri = new Uri(Host.BaseAddress, MessageCentreServer.Prefix).AbsoluteUri;
            settings.AllowedReceivers = receivers;
            settings.AllowedSenders = NotificationSenderTypes.MessageCentre;
            settings.NotificationPollingInterval = TimeSpan.FromSeconds(2);
            settings.CommunicationPort = 0;
            settings.PriorityHighShowNotifications = ActionPreference.On;
            // Caller overrides run after the defaults above, so any of them can be replaced; a
            // null configure keeps the defaults.
            configure?.Invoke(settings);
            Settings = settings;

            IServiceContainerBuilder builder = _locator;
            builder.RegisterService<ILogging>(Logging.Null);
            // Without a caller clock, time runs 20 times faster than system time, so the 2-second
            // polling interval passes in about 0.1 s of real time.
            builder.RegisterService<IClock>(clock ?? new SpeedClock(new SystemClock(), 20));
            builder.RegisterService<MiroNor.Common.Interfaces.IDialogFeature>(Dialog);
            builder.RegisterService<IBackgroundThread>(new BackgroundThread());
            builder.RegisterService<IWebApiClient>(new WebApiClient());
            builder.RegisterService<ISettingsStore>(store);
            builder.RegisterService<global::MiroNor.DeviceRegistration.Common.ISettings>(new DrSettings(RegistrationId));
            // Registered as a factory that takes the background thread from the locator, so the
            // IBackgroundThread registration above must exist before the connection is first
            // resolved.
            builder.RegisterService<ISQLiteConnection>(l => new TempDatabase(_databasePath).GetAsyncConnection(l.GetService<IBackgroundThread>().Instance));
        }

        public ServerHost Host { get; }
        public RegistrationDictionary Registrations { get; } = new RegistrationDictionary();
        public Guid RegistrationId { get; } = Guid.NewGuid();
        public INotificationProvider Provider { get; private set; }

        /// <summary>The app's settings (a change applies at once).</summary>
        public ReceiverSettings Settings { get; }

        public TestDialog Dialog { get; } = new TestDialog();

        /// <summary>
        /// Resolves from the same locator the application set-up fills, so tests get the instances
        /// the provider itself uses.
        /// </summary>
        public T Get<T>() where T : class => _locator.GetService<T>().Instance;

        /// <summary>The admin's client of the MessageCentre (020).</summary>
        public Client Admin => new Client(new WebApiClient().WithAddress(new Uri(Host.BaseAddress, MessageCentreServer.Prefix).AbsoluteUri));

        public static async Task<ReceiverApp> StartAsync(ReceiverTypes receivers, Action<ReceiverSettings> configure = null, IClock clock = null)
        {
            var app = new ReceiverApp(receivers, configure, clock);
            // Runs after the constructor has registered the platform services, so the
            // application's registrations land in a locator that already holds them.
            await global::MiroNor.NotificationReceiver.Portable.Application.Setup().Setup.RegisterServices(app._locator);
            var channels = app._locator.GetService<INotificationChannels>().Instance;
            app.Provider = app._locator.GetService<INotificationProvider>().Instance;
            // SetReceivers and Start are awaited within Wait, while SetSenders is a plain call
            // between them.
            await app.Provider.SetReceivers(channels.GetReceivers()).WaitAsync(Wait);
            app.Provider.SetSenders(channels.GetSenders());
            await app.Provider.Start().WaitAsync(Wait);
            return app;
        }

        public void Dispose()
        {
            // Stopped before the host goes away, so the provider does not keep polling a disposed
            // server.
            Provider?.Stop().Wait(Wait);
            Host.Dispose();
            _locator.GetService<ISQLiteConnection>().Instance?.Dispose();
            File.Delete(_databasePath);
        }

        /// <summary>
        /// Device-registration settings in which only the registration id carries a value; the
        /// other members return null, zero, an empty string or default.
        /// </summary>
        private sealed class DrSettings : global::MiroNor.DeviceRegistration.Common.ISettings
        {
            public DrSettings(Guid registrationId) => RegistrationId = registrationId;
            public Guid RegistrationId { get; }
            public string RegistrationToken => null;
            public string RegistrationUri => null;
            public TimeSpan RegistrationInterval => TimeSpan.Zero;
            public TimeSpan LostRegistrationRestoreInterval => TimeSpan.Zero;
            public int MaximumRegistrationAttempts => 0;
            public global::MiroNor.DeviceRegistration.Common.ConnectionMonitoring ConnectionMonitoring => default;
            public TimeSpan WifiDisconnectionTimeout => TimeSpan.Zero;
            public string ApplicationKey => "DR";
            public string ApplicationVersion => "";
            public SettingsType SettingsType => SettingsType.Logics;
        }
    }
}

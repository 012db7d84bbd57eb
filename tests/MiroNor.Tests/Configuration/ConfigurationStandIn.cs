using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Application;
using MiroNor.Common.Configuration;
using MiroNor.Common.Device;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Net.Http.Behaviors;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Test;
using MiroNor.Configuration.API.Runtime;
using MiroNor.Servers;
using MiroNor.Servers.Configuration;
using SettingsConfiguration = MiroNor.Common.Configuration.Configuration;

namespace MiroNor.Tests.Configuration
{
    /// <summary>The configuration stand-in server on a started host (a free port unless one is named), used in process through <see cref="Handler" />.</summary>
    internal sealed class ConfigurationStandIn : IDisposable
    {
        /// <summary>
        /// Both servers are added before Host.Start, so both paths exist when the host starts. Port
        /// 0 lets the OS pick a free port.
        /// </summary>
        public ConfigurationStandIn(int? port = null)
        {
            Server = ConfigurationServer.AddTo(Host);
            Regional = ConfigurationServer.AddTo(Host, path: "regional/configuration/api");
            Host.Start(port ?? 0); // prepares the dispatcher, also for in-process use
            // Requests go through the host's own handler, so tests reach the servers without a
            // network. The Recorder wraps that handler so each exchange is noted.
            Handler = new Recorder(Host.Handler);
        }

        /// <summary>
        /// The initializer runs before the constructor body, so Host already exists when the
        /// servers are added to it.
        /// </summary>
        public ServerHost Host { get; } = new ServerHost();

        /// <summary>The configuration server at its default path (miroNor/configuration/api).</summary>
        public ConfigurationServer Server { get; }

        /// <summary>A second one on the same host (regional/configuration/api), for hops.</summary>
        public ConfigurationServer Regional { get; }

        public Recorder Handler { get; }

        /// <summary>A value the server serves a signed-in Notification.Receiver on Android at acme, as sent (e.g. a URL on <paramref name="server" />).</summary>
        public string Served(string section, string key, string server)
            => ((IDictionary<string, IDictionary<string, object>>)Server.GetSettings("acme", "Notification.Receiver", "1.2.0", OperatingSystems.Android, true, server, out _))[section][key].ToString();

        public void Dispose() => Host.Dispose();

        /// <summary>Passes requests to the host and notes each as "status path" (e.g. "304 /miroNor/configuration/api/1.0/settings/acme/...").</summary>
        internal sealed class Recorder : DelegatingHandler
        {
            public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

            public Recorder(HttpMessageHandler inner) : base(inner)
            {
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The entry is written only after the response arrives, so a send that throws is
                // never noted. Entries follow completion order.
                var response = await base.SendAsync(request, cancellationToken);
                // HttpClient copies its default headers onto the request before handlers run, so a
                // token set through DefaultRequestHeaders shows up here.
                var token = request.Headers.Authorization != null ? " (token)" : "";
                // Only the path is kept, without host or query, so any host used in process yields
                // the same entry.
                Requests.Enqueue($"{(int)response.StatusCode} {request.RequestUri.AbsolutePath}{token}");
                return response;
            }
        }
    }

    /// <summary>
    /// The device side as 016 wires it: Configuration with the factory, remote and local stores, a SettingsManager, and
    /// RemoteSettingsStore for the Notification.Receiver app on Android; its web client sends a token when asked to.
    /// </summary>
    internal sealed class DeviceSettings
    {
        public DeviceSettings(HttpMessageHandler handler = null)
        {
            // Tests pass the Recorder to stay in process. Without a handler the client is built
            // with its own default.
            var client = handler == null ? new WebApiClient() : new WebApiClient(handler);
            client.AddRequestBehavior(new TokenWhenAuthorized());
            // Property initializers have already run, so Configuration and Data exist here. The
            // manager must come before Remote, which takes it.
            Manager = new SettingsManager(Configuration, Configuration, Configuration, Data);
            // The lambda always returns this one client, so the token behaviour added above
            // applies to every request the store makes.
            Remote = new RemoteSettingsStore(() => client, new SettingsUriResolver(string.Empty), Manager,
                new MiroNor.NotificationReceiver.Portable.Application(), new AppVersion("1.2.0"), OperatingSystems.Android,
                Notifier, Registrar, Clock, Lifetime);
            // The remote provider's lambda reads Remote when it is called; Remote is already set
            // by this point.
            Configuration.AddProvider(() => new FactorySettingsStore(), SettingsConfiguration.Class.First);
            Configuration.AddProvider(() => Remote, SettingsConfiguration.Class.Second);
            Configuration.AddProvider(() => new LocalSettingsStore(Data), SettingsConfiguration.Class.Third);
        }

        public SettingsConfiguration Configuration { get; } = new SettingsConfiguration();
        public InMemoryDataStore Data { get; } = new InMemoryDataStore();
        public SettingsManager Manager { get; }
        public RemoteSettingsStore Remote { get; }
        public TestClock Clock { get; } = new TestClock();
        public Lifetime Lifetime { get; } = new Lifetime();
        public CountingRegistrar Registrar { get; } = new CountingRegistrar();
        public MessageLog Notifier { get; } = new MessageLog();

        public T Get<T>() where T : class, IAppSettings, new() => Configuration.Get<T>().Value;

        /// <summary>Adds "Authorization: Bearer" to requests made with UseAuthorization (as 003's OAuth behaviour does) and to no others.</summary>
        private sealed class TokenWhenAuthorized : IWebApiRequestBehavior
        {
            public Task Apply(WebApiRequestContext context)
            {
                // A null UseAuthorization counts as false. The header lives on the client's
                // defaults, so it is cleared for other requests; otherwise a token from an earlier
                // authorized request would ride along.
                context.Client.DefaultRequestHeaders.Authorization = context.Request.Options.UseAuthorization == true
                    ? new AuthenticationHeaderValue("Bearer", "token-of-alice")
                    : null;
                return Task.CompletedTask;
            }
        }
    }

    internal sealed class CountingRegistrar : IRegistrar
    {
        private int _count;
        public int Count => _count;

        public Task<bool> TryRegister()
        {
            // Incremented atomically because a sync may register on another thread than the one
            // reading Count.
            Interlocked.Increment(ref _count);
            return Task.FromResult(true);
        }
    }

    internal sealed class MessageLog : INotifier
    {
        public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();

        public Task Notify(string message)
        {
            Messages.Enqueue(message);
            return Task.CompletedTask;
        }
    }

    /// <summary>The app's lifetime as far as RemoteSettingsStore listens to it (started: sync on; stopped: sync off).</summary>
    internal sealed class Lifetime : IAppLifetime
    {
        public bool IsStarted { get; private set; }
        public event Action Started, Stopped;
        /// <summary>
        /// Subscriptions to these events are dropped, so only Started and Stopped ever fire.
        /// </summary>
        public event Action Initializing { add { } remove { } }
        public event Action Initialized { add { } remove { } }
        public event Action Paused { add { } remove { } }
        public event Action Resumed { add { } remove { } }
        public event Action Activated { add { } remove { } }
        public event Action Deactivated { add { } remove { } }
        public event Action Finishing { add { } remove { } }
        public event Action Finished { add { } remove { } }

        public void Start()
        {
            // The state is set before raising the event, so handlers already see it.
            IsStarted = true;
            Started?.Invoke();
        }

        public void Stop()
        {
            // As in Start, handlers see IsStarted already false.
            IsStarted = false;
            Stopped?.Invoke();
        }
    }
}

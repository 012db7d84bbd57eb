/*
 * Exercises remote settings loading end to end against an in-process ConfigurationStandIn, through
 * the SettingsManager of a DeviceSettings harness. RemoteSettingsStoreTests gets a fresh
 * ConfigurationStandIn and device for each test, since xUnit constructs the class per test and
 * calls Dispose after it. Its tests cover the unauthenticated load followed by the authenticated
 * one, conditional 304 answers, the persisted hash, timed sync on the test clock, settingsUri hops
 * and ReloadAdvised. SettingsDiscoveryTests instead listens on the default port, so it joins
 * RuntimeCollection and builds its own device. Eventually polls because a sync fired by
 * FastForward finishes off the test thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Configuration;
using MiroNor.Common.Device;
using MiroNor.MessageCentre.Common.Model;
using MiroNor.Servers;
using MiroNor.Tests.TestSupport;
using Xunit;
using AuthSettings = MiroNor.Authorization.Portable.Settings;
using DRSettings = MiroNor.DeviceRegistration.Portable.Settings;
using ReceiverSettings = MiroNor.NotificationReceiver.Portable.Settings.Settings;

namespace MiroNor.Tests.Configuration
{
    /// <summary>014's RemoteSettingsStore (through SettingsManager.Load*) against the configuration stand-in, in process.</summary>
    public class RemoteSettingsStoreTests : IDisposable
    {
        private const string Host = "http://config.test"; // in process: any host reaches the stand-in
        /// <summary>
        /// The first test compares request log entries built as a status code, a space, this path
        /// and " (token)".
        /// </summary>
        private const string SettingsPath = "/miroNor/configuration/api/1.0/settings/acme/Notification.Receiver";
        private readonly ConfigurationStandIn _standIn = new ConfigurationStandIn();
        private readonly DeviceSettings _device;

        public RemoteSettingsStoreTests()
        {
            // The harness is given the ConfigurationStandIn's Handler, so its HTTP requests are
            // served in process and listed in Handler.Requests.
            _device = new DeviceSettings(_standIn.Handler);
        }

        public void Dispose() => _standIn.Dispose();

        [Fact]
        public async Task LoadAuthenticatedFollowsTheSettingsUriWithTheTokenAndKeepsTheSettingsOn304()
        {
            // The unauthenticated load runs first and is persisted, so the hash read below belongs
            // to it alone.
            await _device.Manager.LoadUnauthenticated("acme", Host);
            await _device.Manager.Persist();
            Assert.Null(_device.Get<DRSettings>().RegistrationUri); // not for unauthenticated callers
            var unauthenticatedHash = _device.Manager.GetPersistedRemoteSettingsHash();

            // The persisted authenticated load brings values the open load lacked, and so a
            // different hash; RegistrationUri and AllowedReceivers must equal what is served for
            // this host.
            await _device.Manager.LoadAuthenticated();
            await _device.Manager.Persist();

            Assert.StartsWith(Host + "/", _device.Get<DRSettings>().RegistrationUri);
            Assert.Equal(_standIn.Served("DR", "RegistrationUri", Host), _device.Get<DRSettings>().RegistrationUri);
            Assert.Equal(Enum.Parse<ReceiverTypes>(_standIn.Served("Notification.Receiver", "AllowedReceivers", Host)), _device.Get<ReceiverSettings>().AllowedReceivers);
            Assert.NotEqual(unauthenticatedHash, _device.Manager.GetPersistedRemoteSettingsHash());

            // A second authenticated load with nothing changed on the server gets 304: HasChanges
            // stays false and the values from the 200 stay in place, and the token requests show
            // exactly one 200 and one 304.
            await _device.Manager.LoadAuthenticated();

            Assert.False(_device.Remote.HasChanges);
            Assert.Equal(_standIn.Served("Notification.Receiver", "NotificationCentreUri", Host), _device.Get<ReceiverSettings>().NotificationCentreUri);
            Assert.Equal(new[] { "200 " + SettingsPath + " (token)", "304 " + SettingsPath + " (token)" },
                _standIn.Handler.Requests.Where(r => r.EndsWith("(token)")));
        }

        [Fact]
        public async Task SyncsOnItsIntervalAndRegistersWhenTheSettingsChanged()
        {
            var scheduled = 0;
            // Counts timer schedulings; Interlocked because the sync that reschedules runs off the
            // test thread.
            _device.Clock.OnTimerScheduled += t => Interlocked.Increment(ref scheduled);
            await _device.Manager.LoadUnauthenticated("acme", Host);
            await _device.Manager.LoadAuthenticated();
            await _device.Manager.Persist();
            // Starting the lifetime schedules the first sync timer, hence one scheduling before
            // any time passes.
            _device.Lifetime.Start();
            Assert.Equal(1, scheduled);

            // After one interval the sync fetches the changed port, schedules the next timer
            // (count 2) and registers the device once.
            _standIn.Server.Set("Notification.Receiver", "CommunicationPort", 9000);
            _device.Clock.FastForward(TimeSpan.FromMinutes(15)); // base.settingsSyncInterval
            Assert.True(Eventually(() => scheduled == 2));
            Assert.Equal(1, _device.Registrar.Count);
            Assert.Equal(9000, _device.Get<ReceiverSettings>().CommunicationPort);

            _device.Clock.FastForward(TimeSpan.FromMinutes(15)); // unchanged: 304, nothing to register
            Assert.True(Eventually(() => scheduled == 3));
            // Registrar.Count stays 1: only a sync that brought changes registers.
            Assert.Equal(1, _device.Registrar.Count);
            Assert.StartsWith("304 ", _standIn.Handler.Requests.Last());

            // After Stop the fast-forward fires nothing, so the count stays at 3.
            _device.Lifetime.Stop();
            _device.Clock.FastForward(TimeSpan.FromMinutes(15));
            Assert.Equal(3, scheduled);
        }

        [Theory]
        [InlineData("regional", "regional", true, "4321")]          // hop to the regional server, which names itself
        [InlineData("nowhere", "regional", false, "1234")]          // an unreachable hop may stay unresolved: the first settings
        [InlineData("nowhere", "regional", true, "redirected to new one which is not reachable")]
        [InlineData("regional", "miroNor", true, "loop-redirect")]  // the two name each other: the guard ends it
        public async Task LoadFollowsSettingsUriHops(string hop, string regionalHop, bool hopMustBeResolved, string expected)
        {
            // The main server points settingsUri at hop, the regional one at regionalHop and has
            // its own AdminPinCode 4321. First row: acme loads from the main server, follows to
            // regional, which names itself, so the hops end there with pin 4321. Second row: the
            // hop to nowhere fails but need not resolve, so the first settings stay, with pin
            // 1234.
            _standIn.Server.Set("base", "settingsUri", "{server}/" + hop + "/configuration/api/1.0/settings");
            _standIn.Server.Set("base", "SettingsHopMustBeResolved", hopMustBeResolved);
            _standIn.Regional.Set("base", "settingsUri", "{server}/" + regionalHop + "/configuration/api/1.0/settings");
            _standIn.Regional.Set("base", "AdminPinCode", "4321");

            // The task is kept rather than awaited, so the failing rows can hand it to
            // ThrowsAnyAsync.
            var loading = _device.Manager.LoadUnauthenticated("acme", Host);

            // Both expected pins are four characters and every expected message is longer, so the
            // length picks the success rows.
            if (expected.Length == 4)
            {
                await loading;
                Assert.Equal(expected, _device.Get<BaseSettings>().AdminPinCode);
            }
            else
                Assert.Contains(expected, (await Assert.ThrowsAnyAsync<Exception>(() => loading)).Message);
        }

        [Fact]
        public async Task ReloadAdvisedCanBeAskedOnceTheSettingsArePersisted()
        {
            await _device.Manager.LoadUnauthenticated("acme", Host);
            Assert.False(_device.Configuration.ReloadAdvised); // loaded from where base.settingsUri points

            await _device.Manager.Persist();

            Assert.True(_device.Configuration.ReloadAdvised); // where they came from is no longer known: a load finds out
            await _device.Manager.LoadAuthenticated();
            Assert.False(_device.Configuration.ReloadAdvised);
        }

        /// <summary>
        /// Polls every 5 ms for up to 10 seconds and returns false on timeout instead of throwing,
        /// so callers wrap it in Assert.True.
        /// </summary>
        internal static bool Eventually(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.Elapsed > TimeSpan.FromSeconds(10))
                    return false;
                Thread.Sleep(5);
            }
            return true;
        }
    }

    /// <summary>Discovery on a named host: SettingsUriResolver's variants reach the stand-in listening on port 8731.</summary>
    [Collection(RuntimeCollection.Name)] // runs alone: nothing else listens on 8731 meanwhile
    public class SettingsDiscoveryTests
    {
        [Fact]
        public async Task LoadUnauthenticatedFindsTheServerOnTheNamedHostAndLoadsTheOpenSections()
        {
            // Listens on ServerHost.DefaultPort, where the resolver's candidate uris for host
            // localhost arrive.
            using var standIn = new ConfigurationStandIn(ServerHost.DefaultPort);
            var device = new DeviceSettings();

            // Given only the domain acme.local and the host localhost, the load resolves the
            // server and the cid, which comes back as acme.
            await device.Manager.LoadUnauthenticated("acme.local", "localhost");
            await device.Manager.Persist();

            const string server = "http://localhost:8731";
            Assert.Equal(("acme", server + "/miroNor/configuration/api/1.0/settings"), (device.Get<BaseSettings>().Cid, device.Get<BaseSettings>().SettingsUri));
            Assert.StartsWith(server + "/", device.Get<AuthSettings>().SignInUri);
            Assert.Equal(standIn.Served("Auth", "SignInUri", server), device.Get<AuthSettings>().SignInUri);
            // Only the open sections load without a token, so the receiver's NotificationCentreUri
            // stays null.
            Assert.Null(device.Get<ReceiverSettings>().NotificationCentreUri);
            Assert.Contains(device.Notifier.Messages, m => m.Contains("localhost:8731"));
            // The SettingsResolvedUris preference holds the resolver's whole candidate list in its
            // order, not only the uri that answered.
            Assert.Equal(new SettingsUriResolver("acme.local", "localhost").GetUris().Select(u => u.ToString()),
                device.Manager.GetOrDefault<IEnumerable<string>>("SettingsResolvedUris"));
            // Asks the server for the same section the device loaded to get its hash; the device
            // persists that hash wrapped in double quotes.
            standIn.Server.GetSettings("acme", "Notification.Receiver", "1.2.0", OperatingSystems.Android, false, server, out var hash);
            Assert.Equal("\"" + hash + "\"", device.Manager.GetPersistedRemoteSettingsHash());
        }
    }
}

/*
 * Drives the device's registration heartbeat end to end through DrRuntime against a running
 * registration server, checking what the device sends, what the server keeps and what the app
 * shows. Each test starts its own runtime and moves time by firing the sender's timer or
 * fast-forwarding rt.Clock. It then reads back the server's view with rt.Server.With and the
 * device's with rt.Settings, rt.Bell and a recording connection handler. The Collection attribute
 * puts these tests in one xUnit collection, so they run one after another, not in parallel with
 * each other.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MiroNor.Common.Application.Status;
using MiroNor.Common.Device.Enums;
using MiroNor.Common.Diagnostic;
using MiroNor.DeviceRegistration.API.Common.Device;
using MiroNor.DeviceRegistration.Common.Model;
using MiroNor.DeviceRegistration.Portable;
using MiroNor.Common.Net.Http;
using MiroNor.Servers.DeviceRegistration;
using MiroNor.Tests.TestSupport;
using Xamarin.Essentials;
using Xunit;
using Strings = MiroNor.DeviceRegistration.Portable.Resources.Strings;

namespace MiroNor.Tests.DeviceRegistration
{
    /// <summary>The device's heartbeat against the device registration server, as 019 joins it.</summary>
    [Collection(RuntimeCollection.Name)]
    public class RegistrationTests
    {
        /// <summary>
        /// The registration count rises by one per call: one for the new token, one when the sender
        /// starts and one when its timer fires. It must stay at three after the settings call,
        /// which shows the stored token was accepted without registering again.
        /// </summary>
        [Fact]
        public async Task The_sender_registers_the_device_with_its_state_on_its_timer_and_sends_the_token_it_got()
        {
            using var rt = await DrRuntime.StartAsync();
            rt.PnsRegistrar.Receive("pns-42"); // a new PNS token is kept and registered at once
            DrRuntime.Eventually(() => rt.Registrations == 1, "the new PNS token was registered");

            // Starting the sender registers at once and arms the timer with the one-minute
            // interval that the server later records as registration.Interval.
            var timer = rt.StartSender();
            Assert.Equal(2, rt.Registrations);
            Assert.Equal(TimeSpan.FromMinutes(1), timer.RemainingTimeout);
            rt.Fire(timer);
            Assert.Equal(3, rt.Registrations);

            var registration = rt.Registration;
            Assert.Equal(("acme", "Notification.Receiver", "device-7", "2.4.1", TimeSpan.FromMinutes(1)),
                (registration.CompanyId, registration.ApplicationKey, registration.DeviceId, registration.Version, registration.Interval));
            // Parameters become a name-to-text map; a null value stays null, and two parameters
            // with the same name would make ToDictionary throw.
            var parameters = registration.Parameters.ToDictionary(p => p.Name, p => p.ParameterValue.Value?.ToString());
            Assert.Equal("pns-42", parameters["PnsRegistrationToken"]); // 019's app state
            Assert.Equal("10.1.2.3", parameters["LocalIpAddress"]); // 012's
            Assert.Equal("0.5", parameters["BatteryLevel"]);

            // The token the server issued for this registration id must be the one the device kept
            // in its settings.
            var token = rt.Server.With(registration.Id, e => e.Token);
            Assert.Equal(token, rt.Settings.RegistrationToken);
            await rt.Get<IRegistrationService>().SendSettingsAsync(new Dictionary<string, IDictionary<string, object>> { ["DR"] = new Dictionary<string, object> { ["x"] = "1" } });
            Assert.Equal("1", rt.Server.With(registration.Id, e => e.Settings["DR"]["x"].ToString())); // the token named this registration
            Assert.Equal(3, rt.Registrations);
        }

        [Fact]
        public async Task A_call_with_a_token_the_server_no_longer_knows_registers_again_and_is_retried_and_unregister_ends_the_registration()
        {
            using var rt = await DrRuntime.StartAsync();
            rt.StartSender();
            var id = rt.Registration.Id;
            var first = rt.Settings.RegistrationToken;
            // Deleting the registration through the server's admin API leaves the device holding a
            // token the server no longer knows.
            await Admin(rt).DeleteAsync(id);

            // GetLogsAsync must still succeed after the stale token is refused; the id is kept,
            // but a new token replaces the old one and matches the server's.
            Assert.Empty(await rt.Get<IRegistrationService>().GetLogsAsync()); // 417, registered again, retried
            Assert.Equal(id, rt.Registration.Id);
            Assert.NotEqual(first, rt.Settings.RegistrationToken);
            Assert.Equal(rt.Server.With(id, e => e.Token), rt.Settings.RegistrationToken);

            var registrar = rt.Get<IDeviceRegistrar>();
            // Unregister must complete with true within DrRuntime.Wait; afterwards the server
            // marks the registration Deregistered and the device drops both its token and its
            // registered flag.
            Assert.True(await registrar.Unregister().WaitAsync(DrRuntime.Wait));
            Assert.Equal(RegistrationStatus.Deregistered, rt.Registration.Status);
            Assert.Null(rt.Settings.RegistrationToken);
            Assert.False(registrar.IsRegistered);
        }

        [Fact]
        public async Task A_device_call_before_any_registration_registers_first()
        {
            using var rt = await DrRuntime.StartAsync();
            // The device has no registration yet, so the call is expected to register first and
            // then succeed. The success message then appears, and the server stores the
            // registration address under the DR section.
            await rt.Get<ISettingsUploader>().SendSettingsAsync().WaitAsync(DrRuntime.Wait); // no token yet: 417

            Assert.Contains(global::MiroNor.Authorization.Portable.Resources.Strings.SendSettingsSucceeded, rt.Bell.Messages);
            Assert.Equal(rt.RegistrationUri, rt.Server.With(rt.Registration.Id, e => e.Settings["DR"]["RegistrationUri"].ToString()));
        }

        [Fact]
        public async Task A_late_then_lost_registration_is_shown_and_reported_until_the_device_is_back_in_time()
        {
            using var rt = await DrRuntime.StartAsync();
            var info = rt.Get<AppStatusNotificationInfo>();
            var states = new ConcurrentQueue<RegistrationStatus>();
            // Each status update carries its state as a data entry keyed "State", and First throws
            // if an update lacks it; the queue keeps the order in which updates arrive.
            info.Updated += i => states.Enqueue((RegistrationStatus)i.Data.First(d => d.Key == "State").Value);
            var handler = Monitor(rt);
            // Pointing the device at DeadUri makes every registration attempt fail until the
            // address is restored below.
            rt.Settings.RegistrationUri = DrRuntime.DeadUri;

            var timer = rt.StartSender(); // fails; not yet late
            rt.Fire(timer); // fails at half the attempts: late
            // Two failed attempts are expected to give three reports: one per failure plus the
            // change to Late, which also sets Urgency. The connection handler hears nothing until
            // the registration is lost.
            DrRuntime.Eventually(() => states.Count == 3, "both failures and the lateness were reported");
            Assert.Contains(RegistrationStatus.Late, states);
            Assert.True(info.Urgency);
            Assert.Empty(handler.States);

            // A third failure uses up the attempts: the lost-connection notice is shown and the
            // handler is told Lost. The next try is set 30 seconds ahead, not the one-minute
            // interval.
            rt.Fire(timer); // no attempts left: lost
            var lost = rt.Bell.Shown.Single(n => n.Id == NotificationTypes.RegistrationLostConnection);
            Assert.Equal(TimeSpan.FromSeconds(30), timer.RemainingTimeout);
            Assert.Equal(new[] { ConnectionMonitoringState.Lost }, handler.States);

            // With the live address back, the next firing succeeds. It withdraws the same notice
            // object, shows the success message and tells the handler Active; six status reports
            // in all, ending at Active, clear Urgency to null.
            rt.Settings.RegistrationUri = rt.RegistrationUri;
            rt.Fire(timer);
            Assert.Contains(lost, rt.Bell.Withdrawn);
            Assert.Contains(Strings.RegistrationSucceeded, rt.Bell.Messages);
            Assert.Equal(new[] { ConnectionMonitoringState.Lost, ConnectionMonitoringState.Active }, handler.States);
            DrRuntime.Eventually(() => states.Count == 6, "every change was reported");
            Assert.Equal(RegistrationStatus.Active, states.Last());
            Assert.Null(info.Urgency);
        }

        [Fact]
        public async Task Wifi_lost_for_long_is_shown_and_reported_and_wifi_back_or_a_connectivity_change_registers_again()
        {
            using var rt = await DrRuntime.StartAsync();
            var timer = rt.StartSender();
            var handler = Monitor(rt);

            // Twenty seconds of Wi-Fi down on rt.Clock is enough for the Wi-Fi lost notice and a
            // Lost state for the handler.
            rt.Wifi.Set(WifiState.Disconnected);
            rt.Clock.FastForward(TimeSpan.FromSeconds(20));
            var wifiLost = rt.Bell.Shown.Single(n => n.Id == NotificationTypes.WiFiLostConnection);
            Assert.Equal(new[] { ConnectionMonitoringState.Lost }, handler.States);

            rt.Wifi.Set(WifiState.Connected);
            Assert.Contains(wifiLost, rt.Bell.Withdrawn);
            Assert.Equal(new[] { ConnectionMonitoringState.Lost, ConnectionMonitoringState.Active }, handler.States);
            DrRuntime.Eventually(() => rt.Registrations == 2, "Wi-Fi back registered again");
            Assert.Equal(TimeSpan.FromSeconds(30), timer.RemainingTimeout); // and brought the next registration forward

            // Reads Connectivity's private static delegate field "_changed" by reflection and
            // invokes it directly, so every handler stored there sees a change to internet over
            // cellular; a null field, with nothing subscribed, would make the call throw.
            var changed = (EventHandler<ConnectivityChangedEventArgs>)typeof(Connectivity).GetField("_changed", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            changed(null, new ConnectivityChangedEventArgs(NetworkAccess.Internet, new[] { ConnectionProfile.Cellular }));
            DrRuntime.Eventually(() => rt.Registrations == 3, "the connectivity change registered again");
        }

        // ConnectionMonitor.cs: a second "disconnected" left the first Wi-Fi timer running, and Wi-Fi back could not stop it.
        [Fact]
        public async Task Wifi_reported_lost_twice_and_back_in_time_is_not_shown_as_lost()
        {
            using var rt = await DrRuntime.StartAsync();
            rt.StartSender();
            var handler = Monitor(rt);

            // Two disconnects in a row are followed by a reconnect and then the full 20 seconds.
            // The reconnect must cancel whatever both disconnects started, so neither a lost
            // notice nor a Lost state may appear.
            rt.Wifi.Set(WifiState.Disconnected);
            rt.Wifi.Set(WifiState.Disconnected);
            rt.Wifi.Set(WifiState.Connected);
            rt.Clock.FastForward(TimeSpan.FromSeconds(20));
            Assert.DoesNotContain(rt.Bell.Shown, n => n.Id == NotificationTypes.WiFiLostConnection);
            Assert.DoesNotContain(ConnectionMonitoringState.Lost, handler.States);
        }

        [Fact]
        public async Task A_ping_push_registers_again()
        {
            using var rt = await DrRuntime.StartAsync();
            rt.StartSender();
            // A push payload of type "ping" on its own is expected to cause one more registration.
            rt.Pns.Receive(new MiroNor.Sense.PushNotification.Payload { Type = "ping" });
            DrRuntime.Eventually(() => rt.Registrations == 2, "the ping registered again");
        }

        /// <summary>
        /// Builds the server's admin client at the host's base address joined with
        /// DeviceRegistrationServer.DefaultPath and "/api"; it acts on the server directly, apart
        /// from the device.
        /// </summary>
        internal static MiroNor.DeviceRegistration.API.Runtime.Registrations.Client Admin(DrRuntime rt) =>
            new MiroNor.DeviceRegistration.API.Runtime.Registrations.Client(
                new WebApiClient().WithAddress(new Uri(rt.Host.BaseAddress, DeviceRegistrationServer.DefaultPath + "/api").AbsoluteUri), prependRouteAndVersionPrefix: true);

        /// <summary>
        /// Registers a recording handler with the connection monitor and waits for its log line, so
        /// states raised right after this returns reach the handler.
        /// </summary>
        private static Handler Monitor(DrRuntime rt)
        {
            var handler = new Handler();
            rt.Get<IConnectionMonitor>().Register(handler);
            DrRuntime.Eventually(() => rt.Logging.Lines.Any(l => l.StartsWith("Registered a handler")), "the connection monitor took the handler");
            return handler;
        }

        /// <summary>The app's background service as the connection monitor's handler.</summary>
        private sealed class Handler : IConnectionHandler
        {
            /// <summary>
            /// A concurrent queue, because OnReceive may run on threads other than the test's;
            /// States returns a snapshot in arrival order.
            /// </summary>
            private readonly ConcurrentQueue<ConnectionMonitoringState> _states = new ConcurrentQueue<ConnectionMonitoringState>();
            public ConnectionMonitoringState[] States => _states.ToArray();

            public Task OnReceive(IConnectionMonitor sender, ConnectionMonitoringState state)
            {
                _states.Enqueue(state);
                return Task.CompletedTask;
            }
        }
    }
}

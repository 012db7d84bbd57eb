/*
 * Drives a whole app runtime end to end: a configuration server, a host whose outgoing requests
 * can be watched or refused, the registration store and a phone driven by text commands whose
 * screen is read back as text. Each test changes server-side settings or registration state and
 * acts on the phone. It then checks the phone's screen, the stored registration parameters or the
 * app's settings read through the service locator. Waits go through WaitFor or the Eventually
 * helper because syncs, registrations and deliveries finish on their own timers.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Threading;
using MiroNor.Common.Extensions;
using MiroNor.DeviceRegistration.API.Common;
using MiroNor.DeviceRegistration.Common.Model;
using MiroNor.MessageCentre.Common.Model;
using MiroNor.Servers.DeviceRegistration;
using MiroNor.Tests.TestSupport;
using Xunit;
using ServiceLocator = MiroNor.Common.Device.ServiceLocator;
using Settings = MiroNor.NotificationReceiver.Portable.Settings.ISettings;

namespace MiroNor.Tests.App
{
    /// <summary>
    /// Settings from the configuration server, the device registration, the socket receiver and the settings screen on the
    /// stand-in phone.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public sealed class SettingsAndRegistrationTests
    {
        [Fact]
        public void ASettingChangedOnTheServerIsSyncedStoredAndKeptAfterARestartOn304()
        {
            using var app = AppRuntime.Create();
            // A one-second sync interval lets the periodic sync pick the change up well inside
            // Eventually's ten-second bound.
            app.Configuration.Set("base", "settingsSyncInterval", "00:00:01");
            var etags = new ConcurrentQueue<string>(); // If-None-Match of the signed-in settings requests
            // Records If-None-Match only for requests that carry an Authorization header and hit a
            // settings path; returning null lets the request go on, as the refusing scope below
            // does when it is not refusing.
            app.Host.AddRequestScope(r => { if (r.Headers.Authorization != null && r.RequestUri.AbsolutePath.Contains("/settings/")) etags.Enqueue(r.Headers.IfNoneMatch.ToString()); return null; });
            app.Phone.Boot();
            app.SignIn();
            var signedInHash = Parameter(app.Registration, "RemoteSettingsHash");
            Assert.Equal(0.3, App<Settings>().VolumeLevelInActiveCall);

            app.Configuration.Set("Notification.Receiver", "VolumeLevelInActiveCall", 0.7);

            Eventually(() => App<Settings>().VolumeLevelInActiveCall == 0.7, "the periodic sync");
            string hash = null;
            // The assignment inside the lambda keeps the last hash read, which the restart check
            // then looks for.
            Eventually(() => (hash = Parameter(app.Registration, "RemoteSettingsHash")) != signedInHash, "the new hash registered");
            // Cleared so that only the requests made by the restart are checked.
            etags.Clear();
            app.Phone.Restart();
            Assert.Contains(hash, etags); // the server answers 304 to its stored hash ...
            Assert.Equal(0.7, App<Settings>().VolumeLevelInActiveCall); // ... and the app keeps what it stored
        }

        [Fact]
        public void TheRegistrationCarriesTheReceiversPortAndPushTokenAndAPingAfterARestartRegistersAgain()
        {
            using var app = AppRuntime.Boot();
            app.SignIn();
            var registration = app.Registration;
            Assert.Equal("3", Parameter(registration, "mc.AvailableReceivers")); // Polling | Socket
            Assert.Equal("True", Parameter(registration, "mc.IsCommunicationPortAvailable"));
            Assert.True(int.Parse(Parameter(registration, "mc.CommunicationPort")) > 0);
            Assert.False(string.IsNullOrEmpty(Parameter(registration, "PnsRegistrationToken")));

            app.Phone.Restart(); // push reaches the app of this start too
            new RegistrationsService(app.Registrations).DeleteAsync(registration.Id).Wait(); // by an admin
            Assert.Empty(app.Registrations.All());
            // The store was emptied above, so a registration found after this push must come from
            // the ping.
            app.Phone.Do("push {\"type\":\"ping\"}");

            // The null-conditional covers the time with no registration; the id must equal the
            // deleted one, so registering again keeps the same id.
            Eventually(() => app.Registration?.Id == registration.Id, "the registration after the ping");
            Assert.True(app.Registration.Status.HasFlag(RegistrationStatus.Registered));
        }

        [Fact]
        public void ALostRegistrationShowsStatusSystemNotificationAndAlertUntilTheHeartbeatRestoresIt()
        {
            using var app = AppRuntime.Create();
            // One-second intervals and a single attempt make both the loss and the restore show
            // quickly.
            app.Configuration.Set("DR", "RegistrationInterval", "00:00:01");
            app.Configuration.Set("DR", "LostRegistrationRestoreInterval", "00:00:01");
            app.Configuration.Set("DR", "MaximumRegistrationAttempts", 1);
            var refuse = false;
            // While refuse is set, every request to a device-registration path fails with
            // HttpRequestException; otherwise the scope returns null.
            app.Host.AddRequestScope(r => refuse && r.RequestUri.AbsolutePath.Contains("/deviceRegistration/") ? throw new HttpRequestException("refused") : null);
            app.Phone.Boot();
            app.SignIn();

            refuse = true;
            // WaitFor returns the screen text once it contains the given line, so the asserts
            // below read that same screen.
            var screen = app.Phone.WaitFor("\"App status\" \"Current registration status: Lost");
            Assert.Contains("menu: [Powiadomienia systemowe 1]", screen); // the bell: one system notification
            Assert.Contains("TextView#subject_text \"Registration or Wi-Fi connection lost\"", screen); // the connection monitor's alert
            Assert.Contains("-- sound playing: priority_4.wav", screen); // the connection-lost sound

            refuse = false;
            // Clearing refuse lets registration succeed again, and the screen is then read afresh.
            app.Phone.WaitFor("Registration completed successfully");
            screen = app.Phone.Screen();
            Assert.DoesNotContain("connection lost", screen);
            Assert.DoesNotContain("menu: [", screen); // no stale badge: the channel is empty again
        }

        [Fact]
        public void SignOutAfterAnAdminDeletedTheRegistrationRegistersAgainOn417AndUnregisters()
        {
            using var app = AppRuntime.Boot();
            app.SignIn();
            // Deleting the registration first makes sign-out meet a server that no longer has it.
            new RegistrationsService(app.Registrations).DeleteAsync(app.Registration.Id).Wait();

            app.Phone.Do("drawer Account");
            app.Phone.Do("tap Sign out");

            app.Phone.WaitFor("== SignInActivity", TimeSpan.FromSeconds(10));
            // Exactly one registration is stored after sign-out, and it is marked Deregistered.
            Assert.Equal(RegistrationStatus.Deregistered, Assert.Single(app.Registrations.All()).Status);
        }

        [Fact]
        public void ANotificationWrittenToTheAdvertisedSocketPortShowsAsAnAlert()
        {
            using var app = AppRuntime.Create();
            // With polling left out, the trace must name the socket as the channel.
            app.Configuration.Set("Notification.Receiver", "AllowedReceivers", "Socket"); // no polling
            app.Phone.Boot();
            app.SignIn();

            var id = app.Send(2, "Lunch", "<p>Soup today</p>", "Yes;No");

            Assert.Contains("WebView#message_web_view \"Soup today\"", app.Phone.WaitFor("TextView#subject_text \"Lunch\""));
            var trace = Assert.Single(app.MessageCentre.GetNotificationTracesAsync(id, Guid.Empty).Result);
            Assert.Equal(ReceiverTypes.Socket, trace.Channel);
        }

        [Fact]
        public void TheSettingsScreenIsGuardedByTheAdminPinAndSavesAChangedPreference()
        {
            using var app = AppRuntime.Boot();
            app.SignIn();
            app.Phone.Do("drawer Ustawienia");
            app.Phone.Do("type #pin_guard_code 9999");
            // A wrong pin shows a snackbar and keeps the settings closed; the right pin follows.
            Assert.Contains("== snackbar \"Invalid pin\"", app.Phone.Do("tap Submit"));
            app.Phone.Do("type #pin_guard_code 1234"); // the AdminPinCode setting

            var screen = app.Phone.Do("tap Submit");
            Assert.Contains("2. Volume on the phone | Adjust the notification volume | 30", screen);
            Assert.Contains("6. Ringtone | priority_1.wav", screen);
            Assert.Contains("16. Show notifications | Enable or disable receiving pop-ups | off", screen); // low priority
            Assert.Contains("19. Ringtone | priority_4.wav", screen); // connection lost

            screen = app.Phone.Do("tap [16]");
            Assert.Contains("16. Show notifications | Enable or disable receiving pop-ups | on", screen);
            Assert.Contains("17. Vibration | Enable or disable vibration | off", screen);
            // The stored setting is polled because it may not be saved yet when the tap returns.
            Eventually(() => App<Settings>().PriorityLowShowNotifications.IsAllowed(), "the saved preference");

            app.Phone.Do("tap [16]"); // and off again: a user's Off is not allowed
            Eventually(() => !App<Settings>().PriorityLowShowNotifications.IsAllowed(), "the preference saved as off");
        }

        internal static T App<T>() where T : class
        {
            // The locator hands back a disposable handle; it is disposed on return while the
            // instance it held is returned.
            using var service = ServiceLocator.Instance.GetService<T>();
            return service.Instance;
        }

        /// <summary>
        /// Single throws when the parameter is missing or present more than once.
        /// </summary>
        internal static string Parameter(Registration registration, string name) =>
            registration.Parameters.Single(p => p.Name == name).ParameterValue.Value.ToString();

        /// <summary>
        /// Checks the condition first, then every 50 ms, and throws TimeoutException naming what
        /// was awaited once ten seconds have passed without it.
        /// </summary>
        internal static void Eventually(Func<bool> condition, string what)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > until) throw new TimeoutException("not seen: " + what);
                Thread.Sleep(50);
            }
        }
    }
}

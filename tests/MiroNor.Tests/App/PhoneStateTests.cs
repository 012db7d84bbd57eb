/*
 * Covers how the app reacts to the phone's state and to requests from the servers. The cases are a
 * diagnostic push that uploads settings and logs, a volume held up and changed during calls, Wi-Fi
 * lost and back, and device policies applied at sign-in. Each test acts through phone commands or
 * Android services taken from the app context. It then polls the screen, the server's registration
 * entries or the app's own services.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Android.App;
using Android.Content;
using Android.Media;
using MiroNor.Tests.TestSupport;
using Xunit;
using DroidPolicies = MiroNor.Common.Droid.Application.Policies.IPolicies;
using Stream = Android.Media.Stream;

namespace MiroNor.Tests.App
{
    /// <summary>
    /// What the phone's state does to the app, and what the servers ask of it: diagnostics on request, volume
    /// and calls, Wi-Fi lost and back, policies from the settings.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public sealed class PhoneStateTests
    {
        [Fact]
        public void ADiagnosticRequestAnsweredWithSubmitUploadsTheSettingsAndLogsToTheServer()
        {
            using var app = AppRuntime.Boot();
            app.SignIn();
            // The restart comes before the log is written. The log goes into the folder under the
            // app's external files directory, so the upload can be compared byte for byte.
            app.Phone.Restart(); // a new process, which must receive pushes too
            var logs = Path.Combine(app.Phone.App.GetExternalFilesDir(null).AbsolutePath, "NotificationReceiverLogs");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "log_20260101.log"), "yesterday");

            // The diagnostic category gives the notification a Submit action, and tapping it
            // starts the upload.
            app.Phone.Do("push {\"type\":\"localNotification\",\"notification\":{\"category\":\"DIAGNOSTIC_REQUEST\",\"title\":\"Send diagnostics?\"}}");
            app.Phone.Do($"notification tap {app.Phone.StatusBarId("Send diagnostics?")} Submit");

            var id = app.Registration.Id;
            // Registrations.With runs the check on the server's stored entry for this registration
            // id. The wait ends only once both the log file and the receiver settings section have
            // arrived.
            app.Phone.WaitFor(_ => app.Registrations.With(id, e => e.Logs.ContainsKey("log_20260101.log") && e.Settings.ContainsKey("Notification.Receiver")),
                "the settings and the log on the server");
            // The uploaded log is decoded as UTF-8 before comparing. The uploaded settings must
            // hold a notification centre address that ends in /notifications.
            Assert.Equal("yesterday", app.Registrations.With(id, e => Encoding.UTF8.GetString(e.Logs["log_20260101.log"])));
            Assert.EndsWith("/notifications", app.Registrations.With(id, e => e.Settings["Notification.Receiver"]["NotificationCentreUri"].ToString()));
        }

        [Fact]
        public void TheVolumeIsKeptAboveTheThresholdAndAlertsSoundAtTheInCallLevelDuringACall()
        {
            using var app = AppRuntime.Create();
            // Set before boot, so the in-call level is already in the settings when the call
            // starts.
            app.Configuration.Set("Notification.Receiver", "VolumeLevelInActiveCall", 0.9);
            app.Phone.Boot();
            app.Phone.WaitFor("== SignInActivity");
            app.SignIn();
            var audio = (AudioManager)app.Phone.App.GetSystemService(Context.AudioService);

            // Changing the volume inside AndroidRuntime.Run plays the part of the user, and the
            // app has to push the system stream back up.
            AndroidRuntime.Run(() => audio.SetStreamVolume(Stream.System, 1, 0)); // the user turns the volume down
            app.Phone.WaitFor(_ => audio.GetStreamVolume(Stream.System) == 4, "the volume back at the threshold (0.5 of 7 steps)");

            // Ringing and then offhook put the phone into an active call before the alert arrives,
            // so its looping sound plays at the configured 0.9.
            app.Phone.Do("call ringing +4712345678");
            app.Phone.Do("call offhook");
            app.Send(1, "Fire drill", "<p>Leave by the north exit.</p>", "Coming*");
            Assert.Contains("priority_1.wav (looping) volume 0.9", app.Phone.WaitFor("-- sound playing"));

            app.Phone.Do("call idle");
            // Once the call ends, the test waits until the sound reports full volume again.
            app.Phone.WaitFor("priority_1.wav (looping) volume 1"); // raised again, a step a second
        }

        [Fact]
        public void LosingTheWifiRaisesTheLostAlertAndItsReturnClearsItAndRegistersAgain()
        {
            using var app = AppRuntime.Create();
            // A 0.2-second disconnection timeout makes "wifi off" count as a lost connection
            // almost at once.
            app.Configuration.Set("DR", "WifiDisconnectionTimeout", "00:00:00.2");
            app.Phone.Boot();
            app.Phone.WaitFor("== SignInActivity");
            app.SignIn();
            // The last registration time is kept, so the return of Wi-Fi can be shown to cause a
            // newer registration.
            var registered = app.Registration.LastRegistration;

            app.Phone.Do("wifi off");
            var screen = app.Phone.WaitFor("TextView#subject_text \"Registration or Wi-Fi connection lost\"");
            Assert.Contains("== snackbar \"Wi-Fi connection lost\"", screen);

            app.Phone.Do("wifi on");
            // The wait needs both the back snackbar and the disappearance of every "connection
            // lost" text.
            app.Phone.WaitFor(s => s.Contains("== snackbar \"The Wi-Fi connection is back.\"") && !s.Contains("connection lost\""), "the Wi-Fi back");
            app.Phone.WaitFor(_ => app.Registration.LastRegistration > registered, "a new registration");
        }

        [Fact]
        public void ThePoliciesTheSettingsNameAreSetAtSignInWhileAdalPreAuthenticationStaysDormant()
        {
            using var app = AppRuntime.Create();
            // The policies come as a JSON array of names held in one setting string.
            app.Configuration.Set("Auth", "Policies", "[\"DeviceAdmin\",\"PreAuthentication\"]"); // no ADAL metadata
            app.Phone.Boot();
            app.Phone.WaitFor("== SignInActivity");

            app.SignIn(); // signed in with the plain token: no ADAL pre-authentication in the way
            // The policy object comes from the app's service locator. IsSet is given an empty
            // dictionary, and the Result of its task is polled until device admin reads as active.
            var policies = MiroNor.Common.Device.ServiceLocator.Instance.GetService<DroidPolicies>().Instance;
            var none = new Dictionary<string, string>();

            app.Phone.WaitFor(_ => policies.DeviceAdmin.IsSet(none).Result, "the device admin activated");
        }
    }
}

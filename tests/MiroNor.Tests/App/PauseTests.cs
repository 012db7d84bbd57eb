/*
 * Checks the three ways of pausing the receipt of notifications: the launcher shortcut, the action
 * on the app status notification and plugging in a charger. It also checks how each pause ends.
 * The tests read shortcuts and status-bar notifications directly from AndroidRuntime. They confirm
 * the server side by polling the registration's IsPaused parameter through Parameter. The
 * PhoneStatusBar extension turns a notification title into the id that "notification tap" needs.
 */
using System.Linq;
using Android.App;
using MiroNor.Device;
using MiroNor.Tests.TestSupport;
using Xunit;

namespace MiroNor.Tests.App
{
    /// <summary>
    /// Pause and resume on the stand-in phone: by the launcher shortcut, the app status notification's action or the
    /// charger, each with its confirmation; the paused screen, kept over a restart, resumed by a tap. The framework's
    /// texts are Polish (FrameworkStrings): Wstrzymaj = Pause, Tak/Nie = Yes/No.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public sealed class PauseTests
    {
        private const string Pause = "Wstrzymaj";
        private const string PausedScreen = "== AppPausedActivity";

        [Fact]
        public void TheShortcutPausesAfterConfirmationAndThePausedScreenOutlastsARestartUntilTapped()
        {
            using var app = AppRuntime.Boot();
            app.SignIn();
            // The shortcut is published after sign-in, so the test waits for it before Single
            // picks the one with the Wstrzymaj label.
            app.Phone.WaitFor(_ => AndroidRuntime.Shortcuts.Any(s => s.ShortLabel == Pause), "the Pause shortcut");
            var shortcut = AndroidRuntime.Shortcuts.Single(s => s.ShortLabel == Pause);

            // Starting the shortcut's intent inside AndroidRuntime.Run stands for a tap in the
            // launcher.
            AndroidRuntime.Run(() => app.Phone.App.StartActivity(shortcut.Intent)); // tapped in the launcher
            Assert.Contains("Do you want to pause receiving notifications?", app.Phone.WaitFor("Button \"Tak\""));
            app.Phone.Do("tap Tak");

            Assert.Contains("TextView#AppPausedLabel \"Wstrzymano\"", app.Phone.WaitFor(PausedScreen));
            // The paused screen can appear before the server knows the new state, so the parameter
            // is polled until its string form reads True.
            app.Phone.WaitFor(_ => Parameter(app, "IsPaused") == "True", "the pause registered on the server");

            app.Phone.Restart();
            // After the restart the paused screen must return by itself, with no confirmation
            // dialog on top of it.
            app.Phone.WaitFor(s => s.Contains(PausedScreen) && !s.Contains("== dialog"), "the paused screen alone after the restart");
            app.Phone.Do("tap #AppPauseView");
            Assert.Contains("Receiving notifications is paused. Do you want to resume?", app.Phone.WaitFor("Button \"Tak\""));
            app.Phone.Do("tap Tak");

            Assert.DoesNotContain(PausedScreen, app.Phone.WaitFor("== MainActivity"));
            app.Phone.WaitFor(_ => Parameter(app, "IsPaused") == "False", "the resume registered on the server");
        }

        [Fact]
        public void TheStatusNotificationAsksBeforePausingAndTheChargerPausesUntilUnplugged()
        {
            using var app = AppRuntime.Create();
            // The setting turns on pausing while charging. The charger reads as unplugged before
            // boot, so the later "charger on" is a change the app sees.
            app.Configuration.Set("base", "PauseWhileCharging", "On");
            Phone.Charger(false);
            app.Phone.Boot();
            app.Phone.WaitFor("== SignInActivity");
            app.SignIn();

            app.Phone.Do($"notification tap {app.Phone.StatusBarId("App status")} {Pause}");
            Assert.Contains("Do you want to pause receiving notifications?", app.Phone.WaitFor("Button \"Nie\""));
            // Answering Nie leaves the app running, so the screen the tap returns has no paused
            // activity.
            Assert.DoesNotContain(PausedScreen, app.Phone.Do("tap Nie")); // declined: the app goes on

            app.Phone.Do("charger on");
            Assert.Contains("The device is connected to a charger.", app.Phone.WaitFor("Button \"Tak\""));
            app.Phone.Do("tap Tak");
            app.Phone.WaitFor(PausedScreen);

            app.Phone.Do("charger off"); // resumes without asking
            // The wait also excludes any dialog, which proves that unplugging did not ask for
            // confirmation.
            app.Phone.WaitFor(s => s.Contains("== MainActivity") && !s.Contains(PausedScreen) && !s.Contains("== dialog"), "the main screen again");
        }

        /// <summary>
        /// The null-conditional chain returns null when there is no registration yet or no such
        /// parameter, so polling callers simply keep waiting.
        /// </summary>
        private static string Parameter(AppRuntime app, string name) =>
            app.Registration?.Parameters.FirstOrDefault(p => p.Name == name)?.ParameterValue?.Value?.ToString();
    }

    internal static class PhoneStatusBar
    {
        /// <summary>Waits for the status-bar notification titled <paramref name="title"/>; returns its id.</summary>
        public static int StatusBarId(this Phone phone, string title)
        {
            // The screen wait makes sure the notification has been posted. The id then comes from
            // the runtime's notification list by an exact match on the title extra, and First
            // throws if nothing matches.
            phone.WaitFor($": \"{title}\"");
            return AndroidRuntime.Notifications.First(n => n.Notification.Extras?.GetString(Notification.ExtraTitle) == title).Id;
        }
    }
}

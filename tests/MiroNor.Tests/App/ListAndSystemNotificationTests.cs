/*
 * Drives the whole app through its phone test runtime to check the notifications list, the bell's
 * system notifications and the status-bar notifications that pushes create. Each test boots or
 * creates an AppRuntime and signs in. It then sends text commands through app.Phone and asserts on
 * the screen text that Do and WaitFor return. The list test reaches the view model through App<T>,
 * imported statically from SettingsAndRegistrationTests. StatusBarId pulls out the numeric id that
 * later "notification tap" commands need.
 */
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using MiroNor.DeviceRegistration.Common.Model;
using MiroNor.NotificationReceiver.Portable.ViewModels;
using MiroNor.Tests.TestSupport;
using Xunit;
using static MiroNor.Tests.App.SettingsAndRegistrationTests;
using Notification = MiroNor.NotificationReceiver.Portable.Data.Notification;

namespace MiroNor.Tests.App
{
    /// <summary>The notifications list, the system notifications (bell and list) and the status-bar notifications on the stand-in phone.</summary>
    [Collection(RuntimeCollection.Name)]
    public sealed class ListAndSystemNotificationTests
    {
        [Fact]
        public void TheListShowsActiveAndCompletedReopensAnAlertRefreshesAndClearsTheCompletedAfterConfirmation()
        {
            // Boot starts the phone at once. The bell test uses Create instead, which leaves room
            // to change the configuration before the phone boots.
            using var app = AppRuntime.Boot();
            app.SignIn();
            // The answers are one semicolon-separated string, which becomes the separate Coming
            // and Not in office buttons checked below.
            app.Send(1, "Fire drill", "<p>North exit</p>", "Coming*;Not in office");
            // The first alert opens behind a slide-to-open screen, so it must be swiped before its
            // Coming button can be tapped, and that reply completes it.
            app.Phone.WaitFor("Slide to open");
            app.Phone.Do("swipe");
            app.Phone.Do("tap Coming");
            app.Send(2, "Lunch", "<p>Soup</p>", "Yes;No");
            app.Phone.WaitFor("TextView#subject_text \"Lunch\"");
            app.Phone.Do("swipe");
            // Closing the unanswered Lunch alert asks for confirmation, and Ok leaves it among the
            // active notifications.
            app.Phone.Do("tap Close");
            var screen = app.Phone.Do("tap Ok"); // "The notification is still active"
            // Active notifications come first, then the Completed header with its Clear action,
            // then the completed ones with the reply that was given.
            Assert.Matches(@"1\. Lunch \| Received: .*\n\s*2\. Completed notifications \| Clear\n\s*3\. Fire drill \| Replied with 'Coming'", screen);

            // Reopening a completed alert shows the recorded reply, shows the other answer
            // disabled and faded, and plays no sound.
            screen = app.Phone.Do("tap Fire drill");
            Assert.Contains("TextView#responded_at_text \"Response: Coming at ", screen);
            Assert.Contains("Button#action_button \"Not in office\" (disabled, faded)", screen);
            Assert.DoesNotContain("-- sound playing", screen);
            app.Phone.Do("tap Close");
            // Pulling the list down must not leave it in the refreshing state on the screen the
            // swipe returns.
            Assert.DoesNotContain("(refreshing)", app.Phone.Do("swipe #recycler_view"));

            // Tak confirms the delete, which runs in the background, so the test waits until only
            // the Lunch item is left.
            Assert.Contains("Delete all completed notifications?", app.Phone.Do("tap Clear"));
            app.Phone.Do("tap Tak");
            app.Phone.WaitFor("list#recycler_view (1 items)"); // deleted in the background, then the list syncs

            // The list follows every change of the view model's items, an added one too.
            App<NotificationListViewModel>().Items.Add(new Notification { Id = Guid.NewGuid(), Subject = "Drill", ReceivedAt = DateTime.UtcNow });
            // Reaching two items proves that the list picked up the collection change without any
            // refresh by the user.
            screen = app.Phone.WaitFor("list#recycler_view (2 items)");
            Assert.Contains("Lunch | Received", screen);
        }

        [Fact]
        public void TheBellListsASystemNotificationWhoseResolveFailsOfferingRetryThenResolves()
        {
            // Create rather than Boot lets the registration settings below be written before the
            // phone starts.
            using var app = AppRuntime.Create();
            // A one-second registration interval and a single allowed attempt make a refused
            // registration request turn into a lost registration soon after it fails.
            app.Configuration.Set("DR", "RegistrationInterval", "00:00:01");
            app.Configuration.Set("DR", "LostRegistrationRestoreInterval", "00:01:00");
            app.Configuration.Set("DR", "MaximumRegistrationAttempts", 1);
            app.Configuration.Set("DR", "ConnectionMonitoring", "WiFi"); // no alert for the lost registration
            var refuse = false;
            // The lambda reads refuse on every request, so flipping the flag later switches the
            // failure on and off. It throws only for paths under /deviceRegistration/ and returns
            // null for everything else.
            app.Host.AddRequestScope(r => refuse && r.RequestUri.AbsolutePath.Contains("/deviceRegistration/") ? throw new HttpRequestException("refused") : null);
            app.Phone.Boot();
            app.SignIn();
            // Refusing only after sign-in lets the first registration succeed. A later one then
            // fails, and the menu's bell entry shows a count of one.
            refuse = true;
            app.Phone.WaitFor("menu: [Powiadomienia systemowe 1]");

            var screen = app.Phone.Do("tap Powiadomienia systemowe");
            Assert.Contains("1. Błąd | Registration is lost | [#NotificationResolveIcon]", screen);
            // Waiting for the first snackbar to go means the wait for the retry snackbar cannot
            // match the earlier one.
            app.Phone.WaitFor(s => !s.Contains("== snackbar"), "the snackbar of the new system notification gone");
            app.Phone.Do("tap #NotificationResolveIcon");
            // The server still refuses, so resolving fails and the snackbar offers its retry
            // action. Clearing the flag before the tap lets the retry succeed.
            app.Phone.WaitFor("== snackbar \"Registration is lost\" [Ponów próbę]"); // resolving failed
            refuse = false;
            app.Phone.Do("tap Ponów próbę");

            screen = app.Phone.WaitFor("list#NotificationsRecyclerView (0 items)");
            // With the list empty, the bell entry and its counter leave the menu altogether.
            Assert.DoesNotContain("menu: [", screen);
            Eventually(() => app.Registration.Status.HasFlag(RegistrationStatus.Active), "the registration active"); // Late between two registrations a second apart
        }

        [Fact]
        public void PushedLocalNotificationsShowInTheStatusBarWithTheActionsOfTheirTemplate()
        {
            using var app = AppRuntime.Boot();
            app.SignIn();

            // The plain push has no category, so its status-bar entry carries no action buttons.
            var screen = app.Phone.Do("push {\"type\":\"localNotification\",\"notification\":{\"title\":\"Hello\",\"body\":\"from push\"}}");
            var hello = StatusBarId(screen, "\"Hello\" \"from push\"");
            screen = app.Phone.Do("push {\"type\":\"localNotification\",\"notification\":{\"title\":\"Logs?\",\"body\":\"Send them\",\"category\":\"DIAGNOSTIC_REQUEST\"}}");
            // The diagnostic category gives the entry Submit and Cancel actions, listed with their
            // indexes 0 and 1.
            var logs = StatusBarId(screen, "\"Logs?\" \"Send them\" [0: Submit] [1: Cancel]");

            // Tapping the body, or an action by its label, removes that entry from the status bar.
            Assert.DoesNotContain("\"Hello\"", app.Phone.Do($"notification tap {hello}"));
            Assert.DoesNotContain("\"Logs?\"", app.Phone.Do($"notification tap {logs} Cancel"));
        }

        /// <summary>
        /// Matches "notification &lt;id&gt;: " followed by the exact text. The text is escaped so
        /// its quotes and brackets match literally. When the text is absent the test fails and
        /// prints the whole screen.
        /// </summary>
        private static int StatusBarId(string screen, string notification)
        {
            var match = Regex.Match(screen, @"notification (\d+): " + Regex.Escape(notification));
            Assert.True(match.Success, $"no status-bar notification {notification} in:\n{screen}");
            return int.Parse(match.Groups[1].Value);
        }
    }
}

/*
 * Each test starts the app fully, takes a notifier from the locator and checks what reaches the
 * runtime: posted status-bar notifications, the ScreenDump text or Dialog.Showing. Effects arrive
 * asynchronously, so every check goes through Eventually, Shows or Posted, which poll until the
 * condition holds or Wait passes. Callbacks record into ConcurrentQueue, BlockingCollection or an
 * Interlocked counter because they may run off the test thread. The busy overlay and snackbar draw
 * on the current activity, which TestDroidApp hands to them whenever it changes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Service.Notification;
using Android.Views;
using MiroNor.Common.Droid.Dialogs;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Interfaces.Dialogs;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Overlays;
using MiroNor.Common.Resources;
using MiroNor.Tests.TestSupport;
using Xunit;

namespace MiroNor.Tests.Droid
{
    /// <summary>008's notifiers and dialogs: status-bar notifications, snackbar, dialogs and the busy overlay.</summary>
    [Collection(RuntimeCollection.Name)]
    public sealed class NotifierTests
    {
        [Fact]
        public void ASystemNotificationOffersTheTemplateActionsAndHandlesAnActionAndADismissal()
        {
            using var runtime = DroidRuntime.Start();
            var channel = runtime.Get<ISystemNotificationsChannel>();
            var responses = new ConcurrentQueue<string>();
            // The callback gets the notification and the action id, not its title, so an answer is
            // recorded as "Visitor:reject" rather than "Visitor:Send away".
            var template = new ActionableNotificationTemplate("visit", null, null,
                new INotificationAction[] { new NotificationAction("accept", "Let in"), new NotificationAction("reject", "Send away") },
                (notification, response) => responses.Enqueue(notification.Title + ":" + response));
            channel.RegisterTemplate(template);

            // The template must be registered first so the posted notification can carry its
            // actions.
            channel.Add(new ActionableNotification(template) { Id = Guid.NewGuid(), Title = "Visitor", Description = "At the gate" }, true, null);
            var visitor = Posted("Visitor");
            Assert.Equal(new[] { "Let in", "Send away" }, visitor.Notification.Actions.Select(a => a.Title));
            Assert.Equal("At the gate", visitor.Notification.Extras.GetString(Android.App.Notification.ExtraText));

            // Action index 1 is the second action, "Send away" with id "reject"; answering it is
            // expected to withdraw the notification too.
            AndroidRuntime.TapNotification(visitor.Id, 1);
            Assert.True(DroidRuntime.Eventually(() => responses.Contains("Visitor:reject")));
            Assert.True(DroidRuntime.Eventually(() => AndroidRuntime.Notifications.All(n => n.Id != visitor.Id)));

            channel.Add(new ActionableNotification(template) { Id = Guid.NewGuid(), Title = "Courier", Description = "Parcel" }, true, null);
            // Dismissal reaches the app through the posted id, which Posted returns.
            AndroidRuntime.DismissNotification(Posted("Courier").Id);
            DroidRuntime.Idle();
            // After the dismissal and an idle main thread, the queue still holds only the
            // visitor's answer.
            Assert.Equal(new[] { "Visitor:reject" }, responses); // a dismissal is no response
        }

        [Fact]
        public void ANotificationWithoutCollapseKeyIsShownAndWithdrawn()
        {
            using var runtime = DroidRuntime.Start();
            var channel = (INotificationsChannel)runtime.Get<ISystemNotificationsChannel>();
            // No CollapseKey is set here, unlike the notification in
            // TappingANotificationResolvesIt.
            var notification = new ResolvableNotification { Id = Guid.NewGuid(), Title = "Low battery", Description = "Plug in", TryResolve = () => Task.FromResult(true) };

            channel.Add(notification, true);
            Posted("Low battery");

            channel.Remove(notification);
            // Withdrawal is checked by title, since the posted notification was not kept.
            Assert.True(DroidRuntime.Eventually(() => AndroidRuntime.Notifications.All(n => Title(n) != "Low battery")));
        }

        [Fact]
        public void TappingANotificationResolvesIt()
        {
            using var runtime = DroidRuntime.Start();
            // TrySetResult returns true on its first call, so TryResolve reports success the first
            // time the tap reaches it.
            var resolved = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            ((INotificationsChannel)runtime.Get<ISystemNotificationsChannel>()).Add(new ResolvableNotification
            {
                Id = Guid.NewGuid(), CollapseKey = "network", Title = "No network", Description = "Tap to retry",
                TryResolve = () => Task.FromResult(resolved.TrySetResult(true)),
            }, true);

            AndroidRuntime.TapNotification(Posted("No network").Id);

            Assert.True(resolved.Task.Wait(DroidRuntime.Wait));
        }

        [Fact]
        public void TheSnackbarOffersRetryUntilTheNotificationIsResolved()
        {
            using var runtime = DroidRuntime.Start();
            var attempts = 0;
            // TryResolve fails on the first attempt (attempts becomes 1, and 1 > 1 is false) and
            // succeeds on the second (2 > 1).
            runtime.Get<INotificationsChannel>().Add(new ResolvableNotification
            {
                Id = Guid.NewGuid(), Title = "Sync", Description = "Sync failed", TryResolve = () => Task.FromResult(Interlocked.Increment(ref attempts) > 1),
            }, true);

            // ScreenDump shows a snackbar as its message followed by its action labels in
            // brackets.
            Assert.Contains($"== snackbar \"Sync failed\" [{FrameworkStrings.Retry}]", DroidRuntime.Shows("Sync failed"));
            DroidRuntime.Tap(FrameworkStrings.Retry);
            Assert.True(DroidRuntime.Eventually(() => attempts == 1));

            // Because the first attempt answered false, the snackbar is shown again with Retry.
            DroidRuntime.Shows("Sync failed"); // offered again
            DroidRuntime.Tap(FrameworkStrings.Retry);
            Assert.True(DroidRuntime.Eventually(() => attempts == 2));
        }

        [Fact]
        public void DialogsAskForConfirmationAndShowAlerts()
        {
            using var runtime = DroidRuntime.Start();
            var dialogs = runtime.Get<IDialogFeature>();
            // A BlockingCollection lets TryTake wait up to Wait for a button callback that runs
            // after the tap.
            var answers = new BlockingCollection<string>();

            // Arguments are title, message, then each button's label and callback; tapping "Keep"
            // should call only the second callback.
            dialogs.ShowConfirmation(new ConfirmationDialogOptions("Delete?", "All messages go", "Delete", () => Answer("delete"), "Keep", () => Answer("keep")));
            Assert.Contains("== dialog \"Delete?\"", DroidRuntime.Shows("All messages go"));
            DroidRuntime.Tap("Keep");
            Assert.True(answers.TryTake(out var answer, DroidRuntime.Wait));
            Assert.Equal("keep", answer);

            dialogs.ShowAlert(new AlertDialogOptions("Kept", "Nothing was deleted", () => Answer("closed")));
            DroidRuntime.Shows("Nothing was deleted");
            // The alert's single button carries the framework's Ok label.
            DroidRuntime.Tap(FrameworkStrings.Ok);
            Assert.True(answers.TryTake(out answer, DroidRuntime.Wait));
            Assert.Equal("closed", answer);
            // Both dialogs close once their buttons are tapped, leaving none showing.
            Assert.Empty(Dialog.Showing);

            // The dialog callbacks return a Task, so the local function records the answer and
            // returns a completed one.
            Task Answer(string text)
            {
                answers.Add(text);
                return Task.CompletedTask;
            }
        }

        [Fact]
        public void TheBusyOverlayShowsOnTheCurrentActivityWhileWorkRuns()
        {
            using var runtime = DroidRuntime.Start();
            var work = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            // ShowFor keeps the overlay up while the returned task of work is pending; work stays
            // pending until SetResult below.
            var running = LoadingOverlay.Current.ShowFor(() => work.Task);
            // Shows waits for any dialog on screen, then the dump is checked for the busy progress
            // bar.
            Assert.Contains("ProgressBar (busy)", DroidRuntime.Shows("== dialog"));

            work.SetResult(true);
            Assert.True(running.Wait(DroidRuntime.Wait));
            // The dialog is dismissed after the work ends, so its closing is polled rather than
            // checked at once.
            Assert.True(DroidRuntime.Eventually(() => Dialog.Showing.Count == 0));
        }

        private static StatusBarNotification Posted(string title)
        {
            StatusBarNotification posted = null;
            // The lambda assigns the match to posted as it polls, so the found notification can be
            // returned after Eventually succeeds.
            Assert.True(DroidRuntime.Eventually(() => (posted = AndroidRuntime.Notifications.FirstOrDefault(n => Title(n) == title)) != null), $"\"{title}\" was not posted");
            return posted;
        }

        /// <summary>
        /// The title is read from the notification's ExtraTitle extra.
        /// </summary>
        private static string Title(StatusBarNotification posted) => posted.Notification.Extras.GetString(Android.App.Notification.ExtraTitle);
    }
}

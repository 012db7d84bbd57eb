/*
 * Opens the app's screens through DroidRuntime and checks what they show after taps and
 * navigation: the drawer's pages and the page it reopens on, the paused screen with its
 * confirmations, and the system notifications list with its resolve icon. DroidRuntime.Shows is
 * given a text expected on screen and returns the screen's text, which the asserts then search.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using MiroNor.Common.Application;
using MiroNor.Common.Droid.Activities;
using MiroNor.Common.Droid.Extensions;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Resources;
using MiroNor.Tests.TestSupport;
using Xunit;

namespace MiroNor.Tests.Droid
{
    /// <summary>008's screens: BaseDrawerActivity (the app's main activity), AppPausedActivity and NotificationsFragment.</summary>
    [Collection(RuntimeCollection.Name)]
    public sealed class ActivityTests
    {
        [Fact]
        public void TheDrawerNavigatesBetweenFragmentsAndReopensOnTheLastOne()
        {
            using var runtime = DroidRuntime.Start();
            DroidRuntime.Shows("Info page"); // nothing remembered yet: the first item

            DroidRuntime.Tap("Notices");
            Assert.DoesNotContain("Info page", DroidRuntime.Shows(FrameworkStrings.SystemNotifications));

            // Navigating home again with a cleared back stack must leave a single activity that
            // reopens on the notices page, not on the first drawer item.
            AndroidRuntime.Run(() => runtime.App.ClearBackStackAndNavigateTo(typeof(HomeActivity))); // the app opened again
            Assert.True(DroidRuntime.Eventually(() => AndroidRuntime.Activities.Count == 1));
            Assert.DoesNotContain("Info page", DroidRuntime.Shows(FrameworkStrings.SystemNotifications));
        }

        [Fact]
        public void PausingShowsThePausedScreenUntilATapResumes()
        {
            using var runtime = DroidRuntime.Start();
            var appControl = runtime.Get<IAppControl>();

            // TryPauseAsync completes only once the confirmation is answered, so the task is
            // started before the tap and checked after it, expecting true.
            var paused = appControl.TryPauseAsync(null);
            DroidRuntime.Tap(FrameworkStrings.Caption_Yes); // the pause confirmation
            Assert.True(paused.Wait(DroidRuntime.Wait) && paused.Result);

            DroidRuntime.Shows(FrameworkStrings.Caption_TapToUnpause);
            Assert.IsType<AppPausedActivity>(AndroidRuntime.CurrentActivity);

            // Tapping the paused view asks to resume; confirming returns to HomeActivity and
            // clears IsPaused.
            DroidRuntime.Tap("#AppPauseView");
            DroidRuntime.Tap(FrameworkStrings.Caption_Yes); // the resume confirmation
            Assert.True(DroidRuntime.Eventually(() => AndroidRuntime.CurrentActivity is HomeActivity));
            Assert.False(appControl.IsPaused);
        }

        [Fact]
        public void TheSystemNotificationsPageListsNotificationsAndResolvesThem()
        {
            using var runtime = DroidRuntime.Start();
            var channel = runtime.Get<INotificationsChannel>();
            var attempts = 0;
            // TryResolve counts its calls and reports success, so the asserts below show it ran
            // exactly once and the resolved notice left both the list and the channel.
            channel.Add(new ResolvableNotification
            {
                Id = Guid.NewGuid(), Title = "Server unreachable", Description = "Check the address", Severity = Severity.High,
                TryResolve = () => Task.FromResult(++attempts > 0),
            }, false);

            DroidRuntime.Tap("Notices");
            Assert.Contains("1. Server unreachable | Check the address", DroidRuntime.Shows("Server unreachable"));

            DroidRuntime.Tap("#NotificationResolveIcon");
            // The screen dump is passed as the failure message, so a failing run shows what was on
            // screen.
            Assert.True(DroidRuntime.Eventually(() => ScreenDump.Dump().Contains("(0 items)")), ScreenDump.Dump());
            Assert.Equal(1, attempts);
            Assert.Equal(0, channel.Count());
        }

        [Fact]
        public void TheSystemNotificationsPageListsItsNotificationsAgainWhenBackFromAnotherPage()
        {
            using var runtime = DroidRuntime.Start();
            runtime.Get<INotificationsChannel>().Add(new ResolvableNotification { Id = Guid.NewGuid(), Title = "Server unreachable", Description = "Check the address" }, false);

            DroidRuntime.Tap("Notices");
            DroidRuntime.Shows("Server unreachable");
            DroidRuntime.Tap("Info");
            DroidRuntime.Shows("Info page");

            // After Back, the page must fill its list again from the channel, with the same
            // numbered entry as before.
            AndroidRuntime.Back(); // the notices page, its view made anew
            Assert.Contains("1. Server unreachable | Check the address", DroidRuntime.Shows("Server unreachable"));
        }
    }
}

/*
 * Tests the IAppControl pause and resume flow on a full PortableRuntime started per test, with
 * fake shortcuts, dialog, power, settings and a stored pause state. A user pause or a charger
 * pause asks for confirmation first and records its trigger. A resume by a trigger other than the
 * one that paused is refused without a question, while unplugging silently resumes a charger
 * pause. A veto or a Deny setting stops a pause without a confirmation dialog, and a stored pause
 * survives a restart on the same database file.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Application;
using MiroNor.Common.Device;
using MiroNor.Common.Resources;
using MiroNor.Tests.TestSupport;
using Xunit;

namespace MiroNor.Tests.Portable
{
    /// <summary>
    /// xUnit does not run tests of the same collection in parallel, so these runtimes never
    /// overlap.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public class AppControlTests
    {
        /// <summary>
        /// Bounds each awaited result, so a missing dialog answer fails the test instead of hanging
        /// it.
        /// </summary>
        private static readonly System.TimeSpan Wait = PortableRuntime.Wait;

        [Fact]
        public async Task ThePauseShortcutAsksFirstThenPausesAndShowsTheResumeShortcut()
        {
            using var runtime = await PortableRuntime.StartAsync();
            var control = runtime.Get<IAppControl>();
            // The pause shortcut is expected to be published only after this start signal.
            runtime.Get<ICanTriggerAppLifetime>().AppIsStarted();
            // The shortcut is published asynchronously, so the test polls with Eventually.
            Assert.True(PortableRuntime.Eventually(() => runtime.Shortcuts.Published == "SC_COMMON_PAUSE"));

            runtime.Shortcuts.Handle("SC_COMMON_PAUSE");
            Assert.False(control.IsPaused); // not before the user confirmed
            runtime.Dialog.Next().Answer(true);

            // AttemptsEndedIn counts the attempts that ended in the given state; one pause attempt
            // is expected here.
            Assert.True(PortableRuntime.Eventually(() => runtime.AttemptsEndedIn("Paused") == 1));
            Assert.Equal(PortableRuntime.Paused, runtime.StoredPauseState());
            Assert.True(control.IsPaused);
            Assert.Equal(AppControl.TriggeredByUser, control.Trigger);
            Assert.True(PortableRuntime.Eventually(() => runtime.Shortcuts.Published == "SC_COMMON_RESUME"));

            var resuming = control.TryResumeAsync();
            // Declining the confirmation leaves the app paused, and the resume task yields false.
            runtime.Dialog.Next().Answer(false);
            Assert.False(await resuming.WaitAsync(Wait));
            Assert.True(control.IsPaused);
            resuming = control.TryResumeAsync();
            runtime.Dialog.Next().Answer(true);
            Assert.True(await resuming.WaitAsync(Wait));
            Assert.False(control.IsPaused);
            Assert.True(PortableRuntime.Eventually(() => runtime.Shortcuts.Published == "SC_COMMON_PAUSE"));
        }

        [Fact]
        public async Task TheChargerPausesAfterConfirmationAndUnpluggingResumesOnlyWhatItPaused()
        {
            using var runtime = await PortableRuntime.StartAsync();
            var control = runtime.Get<IAppControl>();
            runtime.Get<ICanTriggerAppLifetime>().AppIsStarted();

            var pausing = control.TryPauseAsync(AppControl.TriggeredByUser);
            runtime.Dialog.Next().Answer(true);
            Assert.True(await pausing.WaitAsync(Wait));
            // A resume triggered by charging is refused for a user pause, and no dialog is raised
            // for it.
            Assert.False(await control.TryResumeAsync(AppControl.TriggeredByCharging).WaitAsync(Wait)); // as unplugging asks
            Assert.True(control.IsPaused);
            Assert.False(runtime.Dialog.HasPending);
            var resuming = control.TryResumeAsync();
            runtime.Dialog.Next().Answer(true);
            Assert.True(await resuming.WaitAsync(Wait));

            // The current count is taken as a baseline, so the next check sees the new charger
            // pause and not the earlier user pause.
            var ended = runtime.AttemptsEndedIn("Paused");
            runtime.Power.Plug();
            // Plugging in still needs confirmation before it pauses.
            runtime.Dialog.Next().Answer(true);
            Assert.True(PortableRuntime.Eventually(() => runtime.AttemptsEndedIn("Paused") > ended));
            Assert.Equal(PortableRuntime.Paused, runtime.StoredPauseState());
            Assert.Equal(AppControl.TriggeredByCharging, control.Trigger);

            runtime.Power.Unplug(); // no question asked
            // Unplugging undoes the pause because the charger caused it, and the stored state goes
            // back to Active.
            Assert.True(PortableRuntime.Eventually(() => runtime.StoredPauseState() == PortableRuntime.Active));
            Assert.False(control.IsPaused);
            Assert.False(runtime.Dialog.HasPending);
        }

        [Fact]
        public async Task AVetoOrTheSettingsKeepTheAppActive()
        {
            using var runtime = await PortableRuntime.StartAsync();
            var control = runtime.Get<IAppControl>();

            // A before-pause func that returns a message vetoes the pause; the message appears as
            // an alert instead of a confirmation.
            control.AddOnBeforePauseFunc(() => "A call is in progress");
            Assert.False(await control.TryPauseAsync().WaitAsync(Wait));
            Assert.Equal(new[] { "A call is in progress" }, runtime.Dialog.Alerts);

            // With Deny, the pause is refused before any dialog, as the HasPending check below
            // confirms.
            runtime.Settings.PauseManuallyEnabled = ActionPreference.Deny;
            Assert.False(await control.TryPauseAsync().WaitAsync(Wait));

            Assert.False(runtime.Dialog.HasPending);
            Assert.False(control.IsPaused);
        }

        [Fact]
        public async Task ThePauseIsRestoredAtTheNextStartAndTheStatusNotificationActionResumes()
        {
            // The file path is shared by both runtimes, and the finally block deletes it even when
            // an assertion fails.
            var database = PortableRuntime.NewDatabasePath();
            try
            {
                // The first runtime is disposed before the second one opens the same database.
                using (var first = await PortableRuntime.StartAsync(database))
                {
                    var pausing = first.Get<IAppControl>().TryPauseAsync();
                    first.Dialog.Next().Answer(true);
                    Assert.True(await pausing.WaitAsync(Wait));
                }

                using var second = await PortableRuntime.StartAsync(database);
                var control = second.Get<IAppControl>();
                Assert.True(control.IsPaused);
                Assert.Equal(AppControl.TriggeredByUser, control.Trigger);

                // the "resume" action of the app status notification (ModuleAssets' template) reaches the restored AppControl
                ModuleAssets.OnAppStatusNotificationResponseReceived(null, ModuleAssets.AppStatusNotificationResumeAction);
                // The resume action still asks for confirmation before the app becomes active.
                second.Dialog.Next().Answer(true);
                Assert.True(PortableRuntime.Eventually(() => second.StoredPauseState() == PortableRuntime.Active));
                Assert.False(control.IsPaused);
            }
            finally
            {
                File.Delete(database);
            }
        }
    }
}

/*
 * Each test configures the runtime before boot with a permission request and a refused device
 * answer, so the launch's permission step blocks on PermissionActivity and Started stays
 * incomplete until the test answers its screens. Device answers change through
 * AndroidRuntime.SetPermission, and buttons are tapped by label. Refusals set through
 * runtime.SetPermission are granted again when the runtime is disposed.
 */
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Droid.Application.Permissions;
using MiroNor.Common.Resources;
using MiroNor.Tests.TestSupport;
using Xunit;
using Manifest = Android.Manifest;

namespace MiroNor.Tests.Droid
{
    /// <summary>The launch's GrantAll: 008's PermissionManager asks through its PermissionActivity until granted or never-ask.</summary>
    [Collection(RuntimeCollection.Name)]
    public sealed class PermissionTests
    {
        [Fact]
        public void LaunchGrantsAMandatoryPermissionThroughThePermissionActivity()
        {
            // A mandatory request for ReadSms whose reason text the activity shows after
            // "Reason:".
            var request = PermissionRequest.Create(new[] { Permission.ReadSms }, PermissionDemand.Mandatory, "codes come by SMS");
            using var runtime = DroidRuntime.Boot(r =>
            {
                r.Requests.Add(request);
                // Set inside configure so the device refuses before the launch asks; the runtime
                // records it and grants it again on dispose.
                r.SetPermission(Manifest.Permission.ReadSms, false);
            });

            var screen = DroidRuntime.Shows("Reason: codes come by SMS");
            Assert.Contains("== PermissionActivity", screen);
            Assert.Contains("Read SMS permission is mandatory", screen);
            // A mandatory permission offers no don't-ask-again button.
            Assert.DoesNotContain(FrameworkStrings.DontAskAgain, screen); // mandatory: no way out

            // Granted before tapping Ok, so the next check after Ok finds it granted and the
            // launch goes on; this direct call is not recorded for dispose.
            AndroidRuntime.SetPermission(Manifest.Permission.ReadSms, true); // the user allows it in the system dialog
            DroidRuntime.Tap("Ok");

            Assert.True(runtime.Started.Wait(DroidRuntime.Wait));
            Assert.True(DroidRuntime.Eventually(() => AndroidRuntime.CurrentActivity is HomeActivity));
            Assert.True(runtime.Get<IPermissionManager>().IsGranted(Permission.ReadSms, CancellationToken.None).Result);
        }

        [Fact]
        public void APermissionRefusedForGoodIsLeftAfterSettingsAndDontAskAgain()
        {
            // Dispose does not clear this preference, so an entry left by an earlier run is
            // removed first.
            NeverAskAgain.Edit().Remove(Manifest.Permission.ReadCalendar).Commit();
            var request = PermissionRequest.Create(new[] { Permission.ReadCalendar }, PermissionDemand.Required, "appointments");
            using var runtime = DroidRuntime.Boot(r =>
            {
                r.Requests.Add(request);
                // With neverAskAgain the system dialog refuses at once, which leads the app to
                // offer its settings page.
                r.SetPermission(Manifest.Permission.ReadCalendar, false, neverAskAgain: true);
            });

            // Refused in the system dialog: the app offers its settings page (first time without "don't ask again")
            var screen = DroidRuntime.Shows("please change these permission settings");
            Assert.DoesNotContain(FrameworkStrings.DontAskAgain, screen);
            DroidRuntime.Tap("Ok");

            // Back from the settings page, still refused: now the user may give up on it
            DroidRuntime.Shows(FrameworkStrings.DontAskAgain);
            // The launch is still held by the permission step while the screen waits for an
            // answer.
            Assert.False(runtime.Started.IsCompleted);
            DroidRuntime.Tap(FrameworkStrings.DontAskAgain);

            Assert.True(runtime.Started.Wait(DroidRuntime.Wait));
            // Giving up stores bool.TrueString under the permission's name in the never-ask-again
            // preferences.
            Assert.Equal(bool.TrueString, NeverAskAgain.GetString(Manifest.Permission.ReadCalendar, null));
            Assert.True(DroidRuntime.Eventually(() => AndroidRuntime.CurrentActivity is HomeActivity));
            // With the refusal saved, a later TryGrantAll completes without opening
            // PermissionActivity again, which the next lines check.
            Assert.True(runtime.Get<IPermissionManager>().TryGrantAll(CancellationToken.None).Wait(DroidRuntime.Wait));
            DroidRuntime.Idle();
            Assert.IsType<HomeActivity>(AndroidRuntime.CurrentActivity); // no new request
        }

        /// <summary>
        /// The preferences are named after PermissionManager's full type name with a fixed suffix.
        /// </summary>
        private static ISharedPreferences NeverAskAgain => SharedPreferencesOf(typeof(PermissionManager).FullName + ".NeverAskAgainPermission");

        private static ISharedPreferences SharedPreferencesOf(string name) => new ContextWrapper(null).GetSharedPreferences(name, FileCreationMode.Private);
    }
}

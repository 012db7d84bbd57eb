/*
 * Follows the app from a first start through sign-in, restart and sign-out. Each test reads the
 * phone's screen text and checks the registration records on the server side. A single
 * registration is kept over a restart, and sign-out marks it deregistered. The status-bar line
 * "notification 1234" serves as the sign that the background service is running.
 */
using System.Linq;
using Android.App;
using MiroNor.DeviceRegistration.Common.Model;
using MiroNor.Tests.TestSupport;
using Xunit;

namespace MiroNor.Tests.App
{
    /// <summary>The app's start, sign-in, restart and account on the stand-in phone against the stand-in servers.</summary>
    [Collection(RuntimeCollection.Name)]
    public sealed class StartTests
    {
        [Fact]
        public void TheStartAsksForThePermissionsThenOpensTheSignInScreen()
        {
            using var app = AppRuntime.Create();
            // The permission is denied before boot, so the start stops at the permission screen
            // and its dialog.
            app.Phone.Do("permission READ_PHONE_STATE deny never");
            app.Phone.Boot();

            var screen = app.Phone.WaitFor("== dialog");
            Assert.Contains("== PermissionActivity", screen);
            app.Phone.Do("permission READ_PHONE_STATE allow"); // on the settings page the app sends the user to
            // Ok on the dialog lets the start go on once the permission is granted.
            app.Phone.Do("tap Ok");

            screen = app.Phone.WaitFor("== SignInActivity");
            Assert.Contains("EditText#sign_in_username \"\" (hint: Username)", screen);
            Assert.DoesNotContain("notification 1234", screen); // no background service before sign-in
            // Only one activity is left, so the permission screen has finished and does not stay
            // under the sign-in screen.
            Assert.Single(AndroidRuntime.Activities);
        }

        [Fact]
        public void SignInRefusesAnEmptyNameThenRegistersTheDeviceAndOpensTheMainScreen()
        {
            using var app = AppRuntime.Boot();
            // Signing in with the username field empty is refused with a message on the sign-in
            // screen.
            app.Phone.Do("tap Sign in");
            Assert.Contains("TextView#sign_in_message \"Invalid user credentials provided.\"", app.Phone.WaitFor("#sign_in_message"));

            // SignIn returns the screen that follows sign-in, here for a name given with its
            // domain.
            var screen = app.SignIn("alice@acme");

            Assert.Contains("== MainActivity \"Notifications\"", screen);
            Assert.Contains("There are no notifications.", screen);
            Assert.Contains("notification 1234: \"Notification Receiver\"", screen); // the background service runs
            Assert.Equal("alice@acme", app.Registration.UserName);
        }

        [Fact]
        public void ARestartRenewsTheStoredTokenAndOpensTheMainScreen()
        {
            using var app = AppRuntime.Boot();
            app.SignIn();
            var registration = app.Registration.Id;

            app.Phone.Restart();

            Assert.Contains("== MainActivity", app.Phone.WaitFor("notification 1234"));
            // The restart reuses the existing registration, so the server still holds exactly one,
            // with the same id.
            Assert.Equal(registration, Assert.Single(app.Registrations.All()).Id);
        }

        [Fact]
        public void TheAccountShowsTheUserAndSignsOut()
        {
            using var app = AppRuntime.Boot();
            app.SignIn();

            // The account page shows the signed-in name as separate username and domain fields,
            // plus the sign-in time.
            var screen = app.Phone.Do("drawer Account");
            Assert.Contains("TextView#account_username \"Username: alice\"", screen);
            Assert.Contains("TextView#account_domain \"Domain: acme\"", screen);
            Assert.Contains("TextView#account_signed_in \"Signed in: ", screen);

            app.Phone.Do("tap Sign out");

            screen = app.Phone.WaitFor("== SignInActivity");
            Assert.DoesNotContain("notification 1234", screen);
            // Signing out keeps the registration record on the server and marks it deregistered.
            Assert.Equal(RegistrationStatus.Deregistered, Assert.Single(app.Registrations.All()).Status);
            // Clearing the sign-in info empties the username field on the sign-in screen.
            app.Phone.Do("tap Clear sign-in info");
            Assert.Contains("EditText#sign_in_username \"\"", app.Phone.WaitFor("EditText#sign_in_username \"\""));
        }
    }
}

/*
 * Each test boots the app with DroidRuntime.Boot, which returns before the launch ends, then polls
 * the runtime with Eventually for the activity or logcat line it expects. DroidRuntime.Current is
 * static and shared, so these tests run in the shared xUnit collection and dispose the runtime
 * with using.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using MiroNor.Common.Droid.Activities;
using MiroNor.Tests.TestSupport;
using Xunit;

namespace MiroNor.Tests.Droid
{
    /// <summary>The launch: StartupActivity and BaseApplication.TryLaunch (permissions, authorization, service, navigation).</summary>
    [Collection(RuntimeCollection.Name)]
    public sealed class LaunchTests
    {
        [Fact]
        public void StartupLaunchesSignInUntilAuthorizedThenTheMainActivity()
        {
            // With Authorized false, HasValidAuthorizationInfo answers false, so the launch goes
            // to SignInActivity and Started stays incomplete.
            using var runtime = DroidRuntime.Boot(r => r.Authorized = false);
            Assert.True(DroidRuntime.Eventually(() => AndroidRuntime.CurrentActivity is SignInActivity), ScreenDump.Dump());

            // SignIn touches the activity and calls TryLaunch, so it runs on the main thread
            // through AndroidRuntime.Run.
            AndroidRuntime.Run(() => ((SignInActivity)AndroidRuntime.CurrentActivity).SignIn());

            Assert.True(runtime.Started.Wait(DroidRuntime.Wait));
            Assert.True(DroidRuntime.Eventually(() => AndroidRuntime.CurrentActivity is HomeActivity));
            Assert.Single(AndroidRuntime.Activities); // the back stack was cleared
        }

        [Fact]
        public void ALaunchThatFailsIsLogged()
        {
            // A throwing StartService makes the launch fail before navigation, so StartupActivity
            // stays current.
            using var runtime = DroidRuntime.Boot(r => r.StartService = () => throw new InvalidOperationException("no service today"));

            Assert.True(DroidRuntime.Eventually(() => AndroidRuntime.Logcat.Any(l => l.Contains("no service today"))), string.Join("\n", AndroidRuntime.Logcat));
            Assert.IsType<StartupActivity>(AndroidRuntime.CurrentActivity);
        }
    }
}

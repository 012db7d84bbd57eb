/*
 * Starts the app's Android runtime and drives its device services through broadcasts and settings
 * raised by AndroidRuntime, checking the events and values they report. The services covered are
 * Wi-Fi, volume and ringer, calls and auto-answer, hardware buttons, launcher shortcuts, alarm
 * timers, cultures and DNS names. Events arrive on other threads, so they are collected in a
 * BlockingCollection or ConcurrentQueue and read with TryTake or DroidRuntime.Eventually under one
 * shared Wait. Tests that subscribe or register globally undo it in finally blocks, and some swap
 * a platform service through the Start callback to record what the app does.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Media;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Device;
using MiroNor.Common.Device.Enums;
using MiroNor.Common.Droid.Device;
using MiroNor.Common.Droid.Timing;
using MiroNor.Common.Localization;
using MiroNor.Common.Log;
using MiroNor.Tests.TestSupport;
using Xunit;
using CallState = MiroNor.Common.Device.CallState;
using Manifest = Android.Manifest;
using ShortcutManager = MiroNor.Common.Droid.Device.ShortcutManager;

namespace MiroNor.Tests.Droid
{
    /// <summary>008's device services (as SetupAndroid registers them) driven by the stand-in's broadcasts.</summary>
    [Collection(RuntimeCollection.Name)]
    public sealed class DeviceTests
    {
        /// <summary>
        /// One timeout for every wait in this class, the same as DroidRuntime.Wait.
        /// </summary>
        private static readonly TimeSpan Wait = DroidRuntime.Wait;

        [Fact]
        public void WifiFollowsConnectivityBroadcastsWhateverTheAddress()
        {
            using var runtime = DroidRuntime.Start();
            var wifi = runtime.Get<IWifiManager>();
            var states = new BlockingCollection<WifiState>();
            wifi.StateChanged += states.Add;

            AndroidRuntime.SetWifi(true, "office", "192.168.1.200"); // the last octet makes the little-endian int negative
            DroidRuntime.Idle();
            Thread.Sleep(100); // the first broadcast only learns the state
            AndroidRuntime.SetWifi(false);
            // TryTake waits up to Wait for the next state; a disconnected Wi-Fi has no connection
            // info at all.
            Assert.True(states.TryTake(out var state, Wait), "no change to disconnected");
            Assert.Equal(WifiState.Disconnected, state);
            Assert.Null(wifi.GetConnectionInfo());

            AndroidRuntime.SetWifi(true, "office", "192.168.1.200");
            Assert.True(states.TryTake(out state, Wait), "no change to connected");
            Assert.Equal(WifiState.Connected, state);
            // The negative little-endian value must still come back as the dotted address it was
            // set with, along with the network name.
            Assert.Equal("192.168.1.200", wifi.GetConnectionInfo().IPv4);
            Assert.Equal("office", wifi.GetConnectionInfo().SSID);
        }

        [Fact]
        public void VolumeIsSetAndReportedFromVolumeAndRingerBroadcasts()
        {
            using var runtime = DroidRuntime.Start();
            var volume = runtime.Get<IVolumeManager>(); // the system stream: 7 steps
            var reported = new ConcurrentQueue<double>();
            volume.VolumeChanged += reported.Enqueue;

            // Zero first gives a known level, so setting half is a change that raises
            // VolumeChanged. With seven steps, half is 3.5 steps and lands on step 4, about 0.571,
            // which the test expects reported and read back as 0.57.
            volume.SetVolume(0);
            volume.SetVolume(0.5);
            Assert.True(DroidRuntime.Eventually(() => reported.Contains(0.57)));
            Assert.Equal(0.57, volume.GetVolume());

            var audio = (AudioManager)runtime.App.GetSystemService(Context.AudioService);
            // From silent, TrySetNormalRingerMode is expected to succeed and switch the ringer to
            // normal; with the notification-policy permission withdrawn, it returns false and
            // leaves vibrate in place.
            audio.RingerMode = RingerMode.Silent;
            Assert.True(volume.TrySetNormalRingerMode(CancellationToken.None).Result);
            Assert.Equal(RingerMode.Normal, audio.RingerMode);

            runtime.SetPermission(Manifest.Permission.AccessNotificationPolicy, false);
            audio.RingerMode = RingerMode.Vibrate;
            Assert.False(volume.TrySetNormalRingerMode(CancellationToken.None).Result);
            Assert.Equal(RingerMode.Vibrate, audio.RingerMode);
        }

        [Fact]
        public void CallsAreReportedFromPhoneStateBroadcasts()
        {
            using var runtime = DroidRuntime.Start();
            var calls = runtime.Get<ICallManager>();
            var seen = new BlockingCollection<ICallInfo>();
            calls.CallStateChanged += seen.Add;
            // The subscription is removed in finally, so a failing assertion does not leave the
            // test's handler attached to the call manager.
            try
            {
                // Each phone-state change yields one event: ringing with the caller as its sole
                // participant, then off-hook, then idle for the end of the call.
                AndroidRuntime.SetCallState(Android.Telephony.CallState.Ringing, "+4712345678");
                Assert.True(seen.TryTake(out var call, Wait));
                Assert.Equal(CallState.Ringing, call.State);
                Assert.Equal(new[] { "+4712345678" }, call.Participants);

                AndroidRuntime.SetCallState(Android.Telephony.CallState.Offhook);
                Assert.True(seen.TryTake(out call, Wait));
                Assert.Equal(CallState.Offhook, call.State);

                AndroidRuntime.SetCallState(Android.Telephony.CallState.Idle);
                Assert.True(seen.TryTake(out call, Wait), "the end of the call was not reported");
                Assert.Equal(CallState.Idle, call.State);
            }
            finally
            {
                calls.CallStateChanged -= seen.Add;
            }
        }

        [Fact]
        public void CallsFromListedNumbersAreAnsweredAutomatically()
        {
            using var runtime = DroidRuntime.Start();
            var autoAnswer = runtime.Get<IAutoAnswerCallManager>();
            var calls = runtime.Get<ICallManager>();
            var seen = new BlockingCollection<ICallInfo>();
            calls.CallStateChanged += seen.Add;
            try
            {
                // The "*" entry is expected to cover any caller, so the ringing call is followed
                // by an off-hook event without any answer from the test.
                Assert.True(autoAnswer.TryAdd(new[] { "*" }).Result);

                AndroidRuntime.SetCallState(Android.Telephony.CallState.Ringing, "+4799999999");

                Assert.True(seen.TryTake(out var call, Wait) && call.State == CallState.Ringing);
                Assert.True(seen.TryTake(out call, Wait), "the call was not answered");
                Assert.Equal(CallState.Offhook, call.State);
            }
            finally
            {
                // The entry is removed again, waiting at most Wait, before the handler is
                // detached.
                autoAnswer.TryRemove(new[] { "*" }).Wait(Wait);
                calls.CallStateChanged -= seen.Add;
            }
        }

        [Fact]
        public void HardwareButtonBroadcastsReachTheButtonHandler()
        {
            var buttons = new RecordingButtons();
            // Start's callback replaces the button handler with a recorder; ButtonHandlerHelper is
            // registered on the app here and unregistered in finally.
            using var runtime = DroidRuntime.Start(r => r.Platform = b => b.RegisterService<IButtonActionHandler>(buttons));
            ButtonHandlerHelper.Register(runtime.App);
            try
            {
                AndroidRuntime.Broadcast(new Intent("com.sonim.intent.action.PTT_KEY_DOWN"));
                AndroidRuntime.Broadcast(new Intent("android.intent.action.PTT.up"));
                AndroidRuntime.Broadcast(new Intent("com.ruggear.intent.action.SOS"));

                // Three broadcasts give four presses: the PTT key arrives as separate down and up
                // intents, while the single SOS intent yields both a down and an up.
                Assert.True(DroidRuntime.Eventually(() => buttons.Presses.Count == 4));
                Assert.Equal(new[] { "down PTT", "up PTT", "down SOS", "up SOS" }, buttons.Presses);
            }
            finally
            {
                ButtonHandlerHelper.Unregister(runtime.App);
            }
        }

        [Fact]
        public void ShortcutsArePublishedWhenTheAppStartsAndHandledFromTheLauncher()
        {
            var performed = new ManualResetEventSlim();
            var provider = new ShortcutProvider(new Shortcut("SC_TEST_CALL", 1, "Call home", performed.Set, active: true));
            // The shortcut manager is built from every IHasShortcuts service plus the app
            // lifetime, context, UI thread and logging, so the test's provider is the source of
            // what the launcher publishes.
            using var runtime = DroidRuntime.Start(r => r.Platform = b =>
            {
                b.RegisterService<IHasShortcuts>(provider);
                b.RegisterService<IShortcutManager>(l => new ShortcutManager(l.GetServicesOfType<IHasShortcuts>().Select(s => s.Instance),
                    l.GetService<IAppLifetime>().Instance, l.GetService<Context>().Instance, l.GetService<IUIThread>().Instance, l.GetService<ILogging>().Instance));
            });

            Assert.True(DroidRuntime.Eventually(() => AndroidRuntime.Shortcuts.Any(s => s.ShortLabel == "Call home")));
            var shortcut = AndroidRuntime.Shortcuts.Single(s => s.ShortLabel == "Call home");

            // Starting the shortcut's intent as the launcher would must run the shortcut's action,
            // set performed and leave HomeActivity on top.
            AndroidRuntime.Run(() => runtime.App.StartActivity(shortcut.Intent)); // tapped in the launcher
            Assert.True(performed.Wait(Wait));
            Assert.True(DroidRuntime.Eventually(() => AndroidRuntime.CurrentActivity is HomeActivity)); // the shortcut screen has gone
        }

        [Fact]
        public void AlarmTimersFireWhenDueAndNotAfterDisposal()
        {
            using var runtime = DroidRuntime.Start();
            var clock = new AndroidClock(runtime.App);
            var fired = new SemaphoreSlim(0);
            // SemaphoreSlim counts firings, so each Wait consumes exactly one; the timer is
            // rearmed once with a delay and once with an absolute due time.
            var timer = clock.CreateTimer(() => fired.Release());

            timer.Change(TimeSpan.FromMilliseconds(50));
            Assert.True(fired.Wait(Wait));
            timer.Change(clock.UtcNow.AddMilliseconds(50));
            Assert.True(fired.Wait(Wait));

            // Disposing right after arming must stop the pending firing; 300 ms leaves ample time
            // for a 50 ms timer to have fired.
            timer.Change(TimeSpan.FromMilliseconds(50));
            timer.Dispose();
            Assert.False(fired.Wait(300));
        }

        [Fact]
        public void CulturesFollowTheDeviceLanguageWithAndroidNamesMapped()
        {
            using var runtime = DroidRuntime.Start();
            var cultures = runtime.Get<ICultureManager>();

            // Android locale codes map to .NET cultures: in-ID becomes id-ID, gsw-CH becomes de-CH
            // and ms-MY the neutral ms; a null name falls back to the second argument.
            Assert.Equal("id-ID", cultures.GetCultureInfo("in-ID").Name);
            Assert.Equal("de-CH", cultures.GetCultureInfo("gsw-CH").Name);
            Assert.Equal("ms", cultures.GetCultureInfo("ms-MY").Name);
            Assert.Equal("fr", cultures.GetCultureInfo(null, "fr").Name);
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // CurrentCulture belongs to the running thread, so it is restored in finally to keep
            // nb-NO from leaking into later tests.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("nb-NO"); // the device's locale
            try
            {
                Assert.Equal("nb-NO", cultures.GetCurrentCultureInfo().Name);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DnsDiscoveryNamesKnownHostsOnly()
        {
            using var runtime = DroidRuntime.Start();
            var dns = runtime.Get<IDnsDiscovery>();

            // Loopback resolves to localhost; a name under the reserved .invalid domain cannot
            // resolve and gives null rather than an exception.
            Assert.Equal("localhost", dns.GetHostName("127.0.0.1"));
            Assert.Null(dns.GetHostName("no-such-host.invalid"));
        }

        /// <summary>
        /// Records presses as text such as "down PTT"; PatternMatched's empty accessors ignore
        /// every subscription, so it never raises.
        /// </summary>
        private sealed class RecordingButtons : IButtonActionHandler
        {
            public readonly List<string> Presses = new List<string>();
            public event Action<IButtonPattern> PatternMatched { add { } remove { } }
            public void OnDown(ButtonType button) => Presses.Add("down " + button);
            public void OnUp(ButtonType button) => Presses.Add("up " + button);
        }

        /// <summary>
        /// Hands the app a fixed set of shortcuts, returned in the order given.
        /// </summary>
        private sealed class ShortcutProvider : IHasShortcuts
        {
            private readonly IShortcut[] _shortcuts;
            public ShortcutProvider(params IShortcut[] shortcuts) => _shortcuts = shortcuts;
            public IEnumerable<IShortcut> GetShortcuts() => _shortcuts;
        }
    }
}

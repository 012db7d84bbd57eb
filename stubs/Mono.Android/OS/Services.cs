// Stand-in for Android.OS PowerManager, Vibrator, IBinder and Binder (Mono.Android): wake locks and the vibrator keep
// their state for the device screen (there is no screen to light nor motor to run); battery optimisation exemption
// comes from the device's permission answer table.
using System;
using Android.App;

namespace Android.OS
{
    [Flags]
    public enum WakeLockFlags
    {
        Partial = 0x1,
        ScreenBright = 0xa,
        AcquireCausesWakeup = 0x10000000,
    }

    /// <summary>Controls the power state of the device.</summary>
    public sealed class PowerManager : Java.Lang.Object
    {
        private int _held;

        internal PowerManager() { }

        /// <summary>True while any wake lock that turns the screen on is held (stand-in: the screen is lit).</summary>
        internal bool ScreenOn => _held > 0;

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(this, tag);

        public bool IsIgnoringBatteryOptimizations(string packageName) =>
            AndroidRuntime.IsGranted(Manifest.Permission.RequestIgnoreBatteryOptimizations);

        /// <summary>A request that the device stays on.</summary>
        public sealed class WakeLock : Java.Lang.Object
        {
            private readonly PowerManager _owner;

            internal WakeLock(PowerManager owner, string tag)
            {
                _owner = owner;
                Tag = tag;
            }

            internal string Tag { get; }

            public bool IsHeld { get; private set; }

            public void Acquire()
            {
                lock (_owner)
                {
                    if (IsHeld) return;
                    IsHeld = true;
                    _owner._held++;
                }
            }

            public void Release()
            {
                lock (_owner)
                {
                    if (!IsHeld) throw new Java.Lang.RuntimeException("WakeLock under-locked " + Tag);
                    IsHeld = false;
                    _owner._held--;
                }
            }
        }
    }

    /// <summary>The vibrator of the device: the stand-in records the pattern running.</summary>
    public sealed class Vibrator : Java.Lang.Object
    {
        internal Vibrator() { }

        public bool HasVibrator => true;

        /// <summary>The pattern running (null when still) and whether it repeats.</summary>
        internal long[] Pattern { get; private set; }

        internal bool Repeating { get; private set; }

        public void Vibrate(long[] pattern, int repeat)
        {
            Pattern = pattern;
            Repeating = repeat >= 0;
            if (!Repeating)
            {
                var total = 0L;
                foreach (var step in pattern) total += step;
                System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(total)).ContinueWith(_ =>
                {
                    if (ReferenceEquals(Pattern, pattern)) Pattern = null;
                });
            }
        }

        public void Cancel()
        {
            Pattern = null;
            Repeating = false;
        }
    }

    /// <summary>A remotable object's base interface.</summary>
    public interface IBinder : IDisposable { }

    /// <summary>The identity of binder callers: always the app itself here.</summary>
    public class Binder : Java.Lang.Object, IBinder
    {
        /// <summary>The Linux uid of the app (the first app uid).</summary>
        public static int CallingUid => 10000;
    }
}

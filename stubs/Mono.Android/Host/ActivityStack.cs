// Stand-in for Android's activity manager (part of the runtime behind Mono.Android): one task of activities, started
// by intents (ClearTask, ClearTop, SingleTop, ReorderToFront and NoHistory are honoured), created through their
// parameterless constructors and driven through their lifecycle on the main thread; results go back to the caller.
// Intents without a component are system screens: settings pages answer Canceled, the device-admin screen answers
// from the device's table; any other action has no activity to handle it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App.Admin;
using Android.Content;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// Keeps the task as one list, bottom first, under its own lock. Start checks the target and
    /// queues Launch on the main looper; Launch, BringBack, Finish and SettleBelow then move each
    /// activity through pause, stop and destroy, and DeliverResult passes a finished activity's
    /// result code and data back to its ResultTo caller.
    /// </summary>
    internal sealed class ActivityStack
    {
        private readonly List<Activity> _stack = new List<Activity>();

        public bool HasResumed
        {
            get
            {
                lock (_stack) return _stack.Any(a => a.State == ActivityState.Resumed);
            }
        }

        public Activity Top
        {
            get
            {
                lock (_stack) return _stack.LastOrDefault();
            }
        }

        /// <summary>Drops every activity (the process is gone).</summary>
        public void Clear()
        {
            lock (_stack) _stack.Clear();
        }

        public Activity[] Snapshot()
        {
            lock (_stack) return _stack.ToArray();
        }

        public bool IsRoot(Activity activity)
        {
            lock (_stack) return _stack.FirstOrDefault() == activity;
        }

        public void Start(Context from, Intent intent, Activity resultTo, int requestCode)
        {
            var type = intent.Component?.Target.Type;
            if (type == null)
            {
                StartSystemScreen(intent, resultTo, requestCode);
                return;
            }

            if (!typeof(Activity).IsAssignableFrom(type))
            {
                throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.Component.ClassName);
            }

            var copy = new Intent(intent);
            Post(() => Launch(type, copy, resultTo, requestCode));
        }

        public void Finish(Activity activity) => Post(() =>
        {
            if (activity.IsDestroyed || !Contains(activity)) return;
            var wasTop = Top == activity;
            if (activity.State == ActivityState.Resumed) activity.PerformPause();
            Remove(activity);
            DeliverResult(activity);
            if (wasTop && Top != null) Resume(Top);
            Destroy(activity);
        });

        public void FinishAffinity(Activity activity)
        {
            foreach (var a in Snapshot()) a.IsFinishing = true;
            Post(() =>
            {
                foreach (var a in Snapshot().Reverse())
                {
                    Remove(a);
                    Destroy(a);
                }
            });
        }

        private static void Post(Action action) => new Handler(Looper.MainLooper).Post(action);

        private static void StartSystemScreen(Intent intent, Activity resultTo, int requestCode)
        {
            Result result;
            if (intent.Action == DevicePolicyManager.ActionAddDeviceAdmin)
            {
                result = ((DevicePolicyManager)AndroidRuntime.GetSystemService(Context.DevicePolicyService)).Add(intent);
            }
            else if (intent.Action != null && (intent.Action.StartsWith("android.settings.", StringComparison.Ordinal) || intent.Action == AndroidRuntime.AutoRevokeExemption))
            {
                // No settings screen is shown in this stub: the caller gets Canceled straight
                // away, where Android would open the page.
                result = Result.Canceled;
            }
            else
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }

            if (resultTo != null && requestCode >= 0) Post(() => { if (AndroidRuntime.Tasks.Contains(resultTo)) resultTo.PerformActivityResult(requestCode, result, null); });
        }

        private void Launch(Type type, Intent intent, Activity resultTo, int requestCode)
        {
            var flags = intent.Flags;
            var top = Top;

            // ClearTask takes effect here without NewTask, whereas Android applies it only
            // together with NewTask.
            if (flags.HasFlag(ActivityFlags.ClearTask))
            {
                foreach (var a in Snapshot()) a.IsFinishing = true;
            }
            else if (flags.HasFlag(ActivityFlags.ClearTop) && Find(type) is { } existing)
            {
                foreach (var above in Snapshot().SkipWhile(a => a != existing).Skip(1)) above.IsFinishing = true;
                if (flags.HasFlag(ActivityFlags.SingleTop))
                {
                    BringBack(existing, intent);
                    return;
                }

                existing.IsFinishing = true;
            }
            else if (flags.HasFlag(ActivityFlags.ReorderToFront) && Find(type) is { } reordered)
            {
                BringBack(reordered, intent);
                return;
            }
            else if (flags.HasFlag(ActivityFlags.SingleTop) && top != null && top.GetType() == type && !top.IsFinishing)
            {
                top.PerformNewIntent(intent);
                return;
            }

            var activity = (Activity)Activator.CreateInstance(type, nonPublic: true);
            activity.Intent = intent;
            activity.ResultTo = resultTo;
            activity.RequestCode = requestCode;
            activity.NoHistory = flags.HasFlag(ActivityFlags.NoHistory) || type.GetCustomAttribute<ActivityAttribute>()?.NoHistory == true;

            if (top != null && top.State == ActivityState.Resumed) top.PerformPause();
            lock (_stack) _stack.Add(activity);

            activity.PerformCreate();
            if (activity.IsFinishing)
            {
                Remove(activity);
                DeliverResult(activity);
                Destroy(activity);
                if (Top != null) Resume(Top);
            }
            else
            {
                activity.PerformStart();
                activity.PerformResume();
            }

            SettleBelow(Top);
        }

        private void BringBack(Activity activity, Intent intent)
        {
            var top = Top;
            if (top != activity && top != null && top.State == ActivityState.Resumed) top.PerformPause();
            lock (_stack)
            {
                _stack.Remove(activity);
                _stack.Add(activity);
            }

            activity.PerformNewIntent(intent);
            Resume(activity);
            SettleBelow(activity);
        }

        /// <summary>Below the top: finishing or no-history activities are destroyed, the others stopped.</summary>
        private void SettleBelow(Activity top)
        {
            foreach (var a in Snapshot().Reverse().Where(a => a != top))
            {
                if (a.IsFinishing || a.NoHistory)
                {
                    a.IsFinishing = true;
                    Remove(a);
                    DeliverResult(a);
                    Destroy(a);
                }
                else if (a.State == ActivityState.Resumed || a.State == ActivityState.Paused || a.State == ActivityState.Started)
                {
                    if (a.State == ActivityState.Resumed) a.PerformPause();
                    a.PerformStop();
                }
            }
        }

        private static void Resume(Activity activity)
        {
            if (activity.State == ActivityState.Stopped) activity.PerformStart();
            if (activity.State != ActivityState.Resumed) activity.PerformResume();
        }

        private static void Destroy(Activity activity)
        {
            if (activity.IsDestroyed) return;
            if (activity.State == ActivityState.Resumed) activity.PerformPause();
            if (activity.State != ActivityState.Stopped && activity.State != ActivityState.Created) activity.PerformStop();
            activity.PerformDestroy();
        }

        private static void DeliverResult(Activity activity)
        {
            var caller = activity.ResultTo;
            activity.ResultTo = null;
            if (caller != null && activity.RequestCode >= 0 && !caller.IsDestroyed)
            {
                caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            }
        }

        private Activity Find(Type type)
        {
            lock (_stack) return _stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
        }

        private bool Contains(Activity activity)
        {
            lock (_stack) return _stack.Contains(activity);
        }

        private void Remove(Activity activity)
        {
            lock (_stack) _stack.Remove(activity);
        }
    }
}

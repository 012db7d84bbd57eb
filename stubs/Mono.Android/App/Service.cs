// Stand-in for Android.App.Service (Mono.Android): a background component; the runtime (ServiceRegistry) creates one
// instance per type through its parameterless constructor and calls OnCreate/OnStartCommand/OnDestroy on the main
// thread; StartForeground posts its notification as an ongoing one.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3,
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    /// <summary>An application component that runs without a user interface.</summary>
    public abstract class Service : ContextWrapper
    {
        private int _foregroundId;

        protected Service() { }

        public Application Application => (Application)global::Android.App.Application.Context;

        public virtual void OnCreate() { }

        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy() { }

        /// <summary>Makes the service a foreground service, showing its ongoing notification.</summary>
        public void StartForeground(int id, Notification notification)
        {
            _foregroundId = id;
            notification.Flags |= NotificationFlags.OngoingEvent | NotificationFlags.NoClear | NotificationFlags.ForegroundService;
            // No permission or service-type check here; Android throws a SecurityException when
            // the app lacks the FOREGROUND_SERVICE permission.
            AndroidRuntime.NotificationManager.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && _foregroundId != 0) AndroidRuntime.NotificationManager.Cancel(_foregroundId);
            _foregroundId = 0;
        }

        public void StopSelf() => AndroidRuntime.Services.Stop(GetType());

        internal bool IsForeground => _foregroundId != 0;
    }
}

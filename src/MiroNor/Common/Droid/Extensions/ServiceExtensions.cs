using Android.App;
using Android.Content;
using Java.Lang;
using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Droid.Extensions
{
    /// <summary>
    /// Helpers for running an Android Service as a foreground service with a notification that
    /// opens an activity.
    /// </summary>
    public static class ServiceExtensions
    {
        /// <summary>
        /// Starts the <see cref="Service"/> instance as foreground.
        /// </summary>
        /// <param name="service">The <see cref="Service"/> instance to start.</param>
        /// <param name="serviceId">The unique id.</param>
        /// <param name="launcherType">The activity to open if the user select the notification.</param>
        /// <param name="icon">The notification icon.</param>
        /// <param name="title">The notification title.</param>
        /// <param name="text">The notification description.</param>
        /// <param name="channelId">The notification channel to broadcast the message.</param>
        public static void StartAsForeground([NotNull] this Service service, int serviceId, Type launcherType, int icon, string title, string text = "", string channelId = "ServiceNotifications")
        {
            var context = global::Android.App.Application.Context;
            // The channel-id constructor only exists from API 26 (O). Older versions ignore
            // channelId.
            var builder = global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.O ? new global::Android.App.Notification.Builder(context, channelId) : new global::Android.App.Notification.Builder(context);
            service.StartForeground(serviceId, builder
                .SetSmallIcon(icon)
                .SetContentIntent(BuildIntentToStartApp(service, launcherType))
                .SetContentTitle(title)
                .SetContentText(text)
                .Build());
        }
        /// <summary>
        /// Starts the <see cref="Service"/> instance as foreground.
        /// </summary>
        /// <param name="service">The <see cref="Service"/> instance to start.</param>
        /// <param name="launcherType">The activity to open if the user select the notification.</param>
        /// <param name="icon">The notification icon.</param>
        /// <param name="title">The notification title.</param>
        /// <param name="text">The notification description.</param>
        /// <param name="channelId">The notification channel to broadcast the message.</param>
        public static void StartAsForeground([NotNull] this Service service, Type launcherType, int icon, string title, string text = "", string channelId = "ServiceNotifications")
        {
            // A null service is ignored silently here; the overload with an explicit id has no
            // such check.
            if (service == null) return;

            // Uses BaseApplication.AppStatusNotificationId, the same id that
            // SystemNotificationNotifier skips when it allocates notification ids.
            StartAsForeground(service, MiroNor.Common.Droid.Application.BaseApplication.AppStatusNotificationId, launcherType, icon, title, text, channelId);
        }

        /// <summary>
        /// Build a pending intent to open an application by its <see cref="Type"/>.
        /// </summary>
        /// <param name="packageContext">The application package context for the intent.</param>
        /// <param name="type">The <see cref="Type"/> of application to open.</param>
        /// <returns>The built <see cref="PendingIntent"/> instance.</returns>
        static PendingIntent BuildIntentToStartApp(Context packageContext, Type type)
        {
            var intent = new Intent(packageContext, type);
            // SingleTop and ClearTop bring an existing activity instance to the top instead of
            // stacking a new one. NewTask is needed because the start comes from outside an
            // activity.
            intent.SetFlags(ActivityFlags.SingleTop |
                  ActivityFlags.ClearTop |
                  ActivityFlags.NewTask);

            // Request code 0 with UpdateCurrent means each call for the same activity type
            // replaces the earlier pending intent's extras. Immutable exists from API 23, and
            // Android 12 and later require a mutability flag.
            return PendingIntent.GetActivity(packageContext, 0, intent, global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M ? PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable : PendingIntentFlags.UpdateCurrent);
        }
    }
}

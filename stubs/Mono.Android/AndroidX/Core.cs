// Stand-in for AndroidX.Core (Xamarin.AndroidX.Core): ActivityCompat and ContextCompat forward to the activity/context
// (permissions answered by the runtime's table), NotificationCompat.Builder builds an Android.App.Notification that
// NotificationManagerCompat posts through the NotificationManager, ResourcesCompat and MenuItemCompat.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);

        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => activity.ShouldShowRequestPermissionRationale(permission);
    }

    public static class NotificationCompat
    {
        public const int DefaultSound = 1;
        public const int DefaultVibrate = 2;

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();
            private readonly List<Notification.Action> _actions = new List<Notification.Action>();

            public Builder(Context context, string channelId) => _notification.ChannelId = channelId;

            public Builder SetContentTitle(string title)
            {
                _notification.Extras.PutString(Notification.ExtraTitle, title);
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Extras.PutString(Notification.ExtraText, text);
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                _notification.Icon = icon;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetDeleteIntent(PendingIntent intent)
            {
                _notification.DeleteIntent = intent;
                return this;
            }

            public Builder SetDefaults(int defaults)
            {
                _notification.Defaults = (NotificationDefaults)defaults;
                return this;
            }

            public Builder AddAction(int icon, string title, PendingIntent intent)
            {
                _actions.Add(new Notification.Action(icon, title, intent));
                return this;
            }

            /// <summary>
            /// Each call hands back the same Notification object in this stub, unlike AndroidX,
            /// where every Build gives a new one.
            /// </summary>
            public Notification Build()
            {
                _notification.Actions = _actions.ToArray();
                return _notification;
            }
        }
    }

    /// <summary>Posts notifications through the context's NotificationManager.</summary>
    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        private readonly NotificationManager _manager;

        private NotificationManagerCompat(NotificationManager manager) => _manager = manager;

        public static NotificationManagerCompat From(Context context) =>
            new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));

        public void Notify(int id, Notification notification) => _manager.Notify(id, notification);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => ResourceTable.GetColor(id);

        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);

        /// <summary>Not exported: only the app itself and the system reach the receiver, as every sender on the stand-in phone does.</summary>
        public const int ReceiverNotExported = 4;

        /// <summary>
        /// The flags are ignored in this stub, unlike AndroidX, which passes them on so the
        /// receiver is registered as exported or not exported.
        /// </summary>
        public static Intent RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter, int flags) => context.RegisterReceiver(receiver, filter);
    }
}

namespace AndroidX.Core.Content.Resources
{
    /// <summary>
    /// GetFont only makes a typeface from the resource's entry name in this stub, unlike AndroidX,
    /// which loads the font the resource holds.
    /// </summary>
    public static class ResourcesCompat
    {
        /// <summary>The font resource as a typeface (named after the resource).</summary>
        public static Typeface GetFont(Context context, int id) =>
            Typeface.Create(ResourceTable.GetEntryName(id) ?? throw new Android.Content.Res.Resources.NotFoundException($"Font resource ID #0x{id:x} could not be retrieved."), TypefaceStyle.Normal);
    }
}

namespace AndroidX.Core.View
{
    public static class MenuItemCompat
    {
        public static Android.Views.View GetActionView(IMenuItem item) => item.ActionView;
    }
}

// Stand-in for Android.App.Notification, its Builder, NotificationChannel and NotificationManager (Mono.Android), and
// Android.Service.Notification.StatusBarNotification: posted notifications are kept (newest first) so the device can
// show them, tap them (content intent, actions) and dismiss them (delete intent); a notification posted on a channel
// that was not created is dropped with an error in the log, as on Android 8 and later.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Service.Notification;

namespace Android.App
{
    [Flags]
    public enum NotificationFlags
    {
        OngoingEvent = 0x2,
        AutoCancel = 0x10,
        NoClear = 0x20,
        ForegroundService = 0x40,
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
        All = -1,
    }

    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    /// <summary>A notification for the status bar.</summary>
    public class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";

        public string ChannelId { get; internal set; }

        public int Icon { get; set; }

        public long When { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public PendingIntent ContentIntent { get; set; }

        public PendingIntent DeleteIntent { get; set; }

        public Action[] Actions { get; set; } = Array.Empty<Action>();

        public Bundle Extras { get; set; } = new Bundle();

        public NotificationDefaults Defaults { get; set; }

        public NotificationFlags Flags { get; set; }

        /// <summary>A button of a notification.</summary>
        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent)
            {
                Icon = icon;
                Title = title;
                ActionIntent = intent;
            }

            public int Icon { get; }

            public string Title { get; }

            public PendingIntent ActionIntent { get; }
        }

        /// <summary>Builds a notification.</summary>
        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context) { }

            public Builder(Context context, string channelId) => _notification.ChannelId = channelId;

            public Builder SetSmallIcon(int icon)
            {
                _notification.Icon = icon;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Extras.PutString(ExtraTitle, title);
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Extras.PutString(ExtraText, text);
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Notification Build() => _notification;
        }
    }

    /// <summary>A category of notifications with its behaviour.</summary>
    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public Net.Uri Sound { get; private set; } = Media.RingtoneManager.GetDefaultUri(Media.RingtoneType.Notification);

        public bool CanShowBadge { get; private set; } = true;

        public bool ShouldVibrate { get; private set; }

        /// <summary>
        /// The audio attributes are dropped and only the sound is kept. Android stores both on the
        /// channel.
        /// </summary>
        public void SetSound(Net.Uri sound, Media.AudioAttributes audioAttributes) => Sound = sound;

        public void SetShowBadge(bool showBadge) => CanShowBadge = showBadge;

        public void EnableVibration(bool vibration) => ShouldVibrate = vibration;
    }

    /// <summary>Posts and cancels the app's notifications; keeps its channels.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        private readonly List<StatusBarNotification> _posted = new List<StatusBarNotification>();
        private readonly List<NotificationChannel> _channels = new List<NotificationChannel>();

        internal NotificationManager() { }

        public IList<NotificationChannel> NotificationChannels
        {
            get
            {
                lock (_channels) return _channels.ToList();
            }
        }

        /// <summary>True when the app may change Do Not Disturb (the device's answer table).</summary>
        public bool IsNotificationPolicyAccessGranted => AndroidRuntime.IsGranted(Manifest.Permission.AccessNotificationPolicy);

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
            {
                // Creating a channel again with an id that is already kept leaves the old channel
                // as it was. Android updates the existing channel's name.
                if (_channels.All(c => c.Id != channel.Id)) _channels.Add(channel);
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_channels) return _channels.FirstOrDefault(c => c.Id == channelId);
        }

        public void Notify(int id, Notification notification) => Notify(null, id, notification);

        public void Notify(string tag, int id, Notification notification)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O && GetNotificationChannel(notification.ChannelId) == null)
            {
                Util.Log.Error("NotificationService", $"No Channel found for pkg={AndroidRuntime.PackageName}, channelId={notification.ChannelId}, id={id}, tag={tag}");
                return;
            }

            lock (_posted)
            {
                _posted.RemoveAll(n => n.Id == id && n.Tag == tag);
                _posted.Insert(0, new StatusBarNotification(id, tag, notification));
            }
        }

        public void Cancel(int id) => Cancel(null, id);

        public void Cancel(string tag, int id)
        {
            lock (_posted) _posted.RemoveAll(n => n.Id == id && n.Tag == tag);
        }

        public void CancelAll()
        {
            // Ongoing and no-clear notifications survive here. Android's CancelAll also removes
            // the app's own ongoing and no-clear notifications.
            lock (_posted) _posted.RemoveAll(n => n.IsClearable);
        }

        public StatusBarNotification[] GetActiveNotifications()
        {
            lock (_posted) return _posted.ToArray();
        }
    }
}

namespace Android.Service.Notification
{
    /// <summary>A notification as posted in the status bar.</summary>
    public class StatusBarNotification : Java.Lang.Object
    {
        internal StatusBarNotification(int id, string tag, Android.App.Notification notification)
        {
            Id = id;
            Tag = tag;
            Notification = notification;
            PostTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public int Id { get; }

        public string Tag { get; }

        public Android.App.Notification Notification { get; }

        public string PackageName => Android.App.AndroidRuntime.PackageName;

        public long PostTime { get; }

        public bool IsOngoing => Notification.Flags.HasFlag(Android.App.NotificationFlags.OngoingEvent);

        public bool IsClearable => !IsOngoing && !Notification.Flags.HasFlag(Android.App.NotificationFlags.NoClear);
    }
}

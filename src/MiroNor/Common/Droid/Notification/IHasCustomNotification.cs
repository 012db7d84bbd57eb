/*
 * Describes a notification with a fixed id, an optional content-press command, and a builder
 * factory that requires non-null content and delete pending intents.
 */
using Android.App;

using AndroidX.Core.App;

using MiroNor.Common.Annotations;

namespace MiroNor.Common.Droid.Notification
{
  public interface IHasCustomNotification
  {
    int Id { get; }

    [CanBeNull] string ContentPressCommand { get; }

    [NotNull] NotificationCompat.Builder Get([NotNull] PendingIntent contentIntent, [NotNull] PendingIntent deleteIntent);
  }
}

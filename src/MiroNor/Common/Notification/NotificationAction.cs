/*
 * Immutable action description: a key, which ModuleAssets compares against response strings, a
 * caption, and options defaulting to default(NotificationActionOptions).
 */
namespace MiroNor.Common.Notification
{
    public sealed class NotificationAction : INotificationAction
    {
        public NotificationAction(string key, string caption, NotificationActionOptions? options = null)
        {
            Key = key;
            Caption = caption;
            Options = options.GetValueOrDefault();
        }

        public string Key { get; }
        public string Caption { get; }

        public NotificationActionOptions Options { get; }
    }
}

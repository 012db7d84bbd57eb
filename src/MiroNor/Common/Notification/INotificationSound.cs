namespace MiroNor.Common.Notification
{
    /// <summary>
    /// The sound of a notification; each platform defines where it comes from.
    /// </summary>
    public interface INotificationSound
    {
    }
}

namespace MiroNor.Common.Notifiers
{
    /// <summary>
    /// The channel of the system notifications (app status, registration and other notifications of the framework).
    /// </summary>
    public interface ISystemNotificationsChannel : IActionableNotificationsChannel
    {
    }
}

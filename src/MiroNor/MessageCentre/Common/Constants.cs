namespace MiroNor.MessageCentre.Common
{
    /// <summary>
    /// Message Centre constants
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Message type
        /// </summary>
        public const string NotificationType = "Notification";
    }
}

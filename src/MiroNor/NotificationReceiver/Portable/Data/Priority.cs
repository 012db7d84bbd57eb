namespace MiroNor.NotificationReceiver.Portable.Data
{
    /// <summary>
    /// The values of <see cref="INotification.Priority"/>; a lower value is more urgent.
    /// </summary>
    public static class Priority
    {
        /// <summary>
        /// NotificationProvider shows or lists newly added notifications only for these four
        /// values.
        /// </summary>
        public const int Critical = 1;
        public const int High = 2;
        public const int Normal = 3;
        public const int Low = 4;
    }
}

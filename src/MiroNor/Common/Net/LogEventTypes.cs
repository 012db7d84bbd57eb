namespace MiroNor.Common.Net
{
    /// <summary>
    /// Ids of the event messages of the <see cref="Logging.Module" /> module (see <see cref="Logging" />).
    /// </summary>
    internal static class LogEventTypes
    {
        /// <summary>
        /// These ids form their own set, apart from the diagnostic ids.
        /// </summary>
        public const int RequestDispatcherPrepared = 100;
        public const int RequestDispatcherWcfServiceAdded = 101;
    }
}

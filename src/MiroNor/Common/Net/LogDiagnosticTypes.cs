namespace MiroNor.Common.Net
{
    /// <summary>
    /// Ids of the diagnostic messages of the <see cref="Logging.Module" /> module (see <see cref="Logging" />).
    /// </summary>
    internal static class LogDiagnosticTypes
    {
        /// <summary>
        /// Ids run consecutively from 100. Keep each value fixed once it is in use.
        /// </summary>
        public const int ApiFunctional = 100;
        public const int ApiDetailed = 101;
        public const int ApiVerbose = 102;
        public const int ApiDebug = 103;
    }
}

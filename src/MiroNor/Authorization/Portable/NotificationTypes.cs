using System;
using Newtonsoft.Json;

namespace MiroNor.Authorization.Portable
{
    /// <summary>
    /// The Guid is new on every process start, so it must not be stored or compared across runs.
    /// </summary>
    internal static class NotificationTypes
    {
        /// <summary>
        /// Gets notification type for indicating failure of uploading log.
        /// </summary>
        public static readonly Guid SendingLogsFailed = Guid.NewGuid();
    }
}

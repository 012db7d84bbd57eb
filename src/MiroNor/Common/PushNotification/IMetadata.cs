using System;

namespace MiroNor.Common.PushNotification
{
    /// <summary>
    /// The metadata of a push message.
    /// </summary>
    public interface IMetadata
    {
        /// <summary>
        /// Both times are plain DateTime values, and this interface fixes no time zone or Kind.
        /// </summary>
        DateTime ServerTime { get; }

        DateTime ExpiryTime { get; }

        string CollapseKey { get; }
    }
}

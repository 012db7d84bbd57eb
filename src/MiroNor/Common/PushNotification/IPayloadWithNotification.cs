using System.Collections.Generic;

namespace MiroNor.Common.PushNotification
{
    /// <summary>
    /// A push message that carries a notification to show (keys such as "title", "body", "category", "collapseKey").
    /// </summary>
    public interface IPayloadWithNotification : IPayload
    {
        /// <summary>
        /// Values are typed object, so readers must cast each entry, such as "title", themselves.
        /// </summary>
        Dictionary<string, object> Notification { get; }
    }
}

using System.Collections.Generic;

namespace MiroNor.Common.PushNotification
{
    /// <summary>
    /// A push message: its type (which handlers get it), its data and the metadata of the push service.
    /// </summary>
    public interface IPayload
    {
        string Type { get; }

        IMetadata Metadata { get; }

        /// <summary>
        /// Exposed as a mutable Dictionary, so callers can change the data in place.
        /// </summary>
        Dictionary<string, object> Data { get; }
    }
}

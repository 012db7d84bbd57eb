/*
 * Wraps the per-device send results of an add or update call in one Items sequence.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MiroNor.MessageCentre.Common.Models
{
    [DataContract(Namespace = "")]
    public class NotificationResponse
    {
        public NotificationResponse()
        {
            // Starts with an empty list, so Items is not null by default.
            Items = new List<SendNotificationResponse>();
        }

        public NotificationResponse(IEnumerable<SendNotificationResponse> items)
        {
            // Stores the given sequence as passed, so a null argument leaves Items null.
            Items = items;
        }

        [DataMember]
        public IEnumerable<SendNotificationResponse> Items { get; set; }
    }
}

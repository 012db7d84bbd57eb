/*
 * Returns one batch of dequeued notifications as strings, with a flag saying whether more remain
 * queued.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MiroNor.MessageCentre.Common.Models
{
    [DataContract(Namespace = "")]
    public class QueuedNotificationsResponse
    {
        [DataMember]
        public bool HasRemainingNotifications { get; set; }

        [DataMember]
        public IEnumerable<string> Notifications { get; set; }
    }
}

/*
 * Carries the result of acknowledging a notification: its timing, state and confirmation details,
 * plus the notification content.
 */
using System;
using System.Runtime.Serialization;
using MiroNor.MessageCentre.Common.Model;

namespace MiroNor.MessageCentre.Common.Models
{
    [DataContract(Namespace = "")]
    public class AcknowledgeResponse
    {
        [DataMember]
        public DateTime? ServerTime { get; set; }

        [DataMember]
        public DateTime Created { get; set; }

        [DataMember]
        public NotificationState State { get; set; }

        [DataMember]
        public DateTime? Expire { get; set; }

        [DataMember]
        public string ConfirmedWith { get; set; }

        [DataMember]
        public DateTime? ConfirmedAt { get; set; }

        /// <summary>
        /// BaseNotification is not marked as a data contract, so its public properties are
        /// serialized as they stand.
        /// </summary>
        [DataMember]
        public BaseNotification Data { get; set; }
    }
}

/*
 * Reports the outcome of sending one notification through one provider type to one device: success
 * flag, code, message and sequence number.
 */
using System;
using System.Runtime.Serialization;

namespace MiroNor.MessageCentre.Common.Models
{
    [DataContract(Namespace = "")]
    public class SendNotificationResponse
    {
        /// <summary>
        /// Not required, so input without it still deserializes and leaves Guid.Empty.
        /// </summary>
        [DataMember(IsRequired = false)]
        public Guid NotificationId { get; set; }

        [DataMember]
        public ProviderType Type { get; set; }

        [DataMember]
        public bool HasSucceeded { get; set; }

        [DataMember]
        public int Code { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string DeviceId { get; set; }

        [DataMember]
        public int SequenceNr { get; set; }
    }
}

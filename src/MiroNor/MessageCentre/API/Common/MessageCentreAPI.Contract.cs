using System.Runtime.Serialization;

namespace MiroNor.MessageCentre.API.Common
{
    using MiroNor.Common;
    using MiroNor.Common.Net;
    using MiroNor.MessageCentre.Common.Model;
    using MiroNor.MessageCentre.Common.Models;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Threading;
    using System.Threading.Tasks;

    #region EndPoint Data Contract

    /// <summary>
    /// Notification Add and Update
    /// </summary>
    [DataContract(Namespace = "")]
    public class Notification
    {
        /// <summary>
        /// Notification Id
        /// </summary>
        [DataMember]
        public System.Guid Id { get; set; }

        /// <summary>
        /// Optional on the wire, but as a Guid it can never be null: an absent value reads back as
        /// Guid.Empty, so "not sent" and Guid.Empty look the same.
        /// </summary>
        [DataMember(IsRequired = false)]
        public System.Guid DomainId { get; set; }

        /// <summary>
        /// Notification Priority
        /// </summary>
        [Required]
        [DataMember]
        public int Priority { get; set; }

        /// <summary>
        /// TTL to send the notification
        /// </summary>
        [Required]
        [DataMember]
        public int TimeSpan { get; set; }

        /// <summary>
        /// Notification Subject (Not Mandatory)
        /// </summary>
        [DataMember]
        public string Subject { get; set; }

        /// <summary>
        /// Notification Body (Mandatory)
        /// </summary>
        [DataMember]
        [Required]
        public string Body { get; set; }

        /// <summary>
        /// This is a single string, while BaseNotification.Buttons is a list of strings, so one
        /// cannot be assigned to the other without converting.
        /// </summary>
        [DataMember]
        public string Buttons { get; set; }
    }

    /// <summary>
    /// Notification details
    /// </summary>
    [DataContract(Namespace = "")]
    public class NotificationDetails
    {
        /// <summary>
        /// Notification Id
        /// </summary>
        [DataMember]
        public System.Guid Id { get; set; }

        /// <summary>
        /// Customer Id
        /// </summary>
        [DataMember]
        public string CId { get; set; }

        /// <summary>
        /// Application Key
        /// </summary>
        [DataMember]
        public string AppKey { get; set; }

        /// <summary>
        /// User Id
        /// </summary>
        [DataMember]
        public System.Guid UserId { get; set; }

        /// <summary>
        /// Username
        /// </summary>
        [DataMember(IsRequired = false)]
        public string UserName { get; set; }


        /// <summary>
        /// Domain Id
        /// </summary>
        ///<remarks> This property will be available in latest API release only</remarks>
        [DataMember(IsRequired = false)]
        public System.Guid DomainId { get; set; }

        /// <summary>
        /// Domain Name
        /// </summary>
        ///<remarks> This property will be available in latest API release only</remarks>
        [DataMember(IsRequired = false)]
        public string DomainName { get; set; }

        /// <summary>
        /// Notification Subject
        /// </summary>
        [DataMember]
        public string Subject { get; set; }

        /// <summary>
        /// Notification Body
        /// </summary>
        [DataMember]
        public string Body { get; set; }

        /// <summary>
        /// Notification Created Date and MC time to server
        /// </summary>
        [DataMember]
        public DateTime CreatedTimestamp { get; set; }

        /// <summary>
        /// Notification Expire date and MC time to server
        /// </summary>
        [DataMember]
        public DateTime? ExpiredTimestamp { get; set; }

        /// <summary>
        /// Notification Options
        /// </summary>
        [DataMember]
        public string Options { get; set; }

        /// <summary>
        /// Notification State
        /// </summary>
        [DataMember]
        public string State { get; set; }

        /// <summary>
        /// Notification confirmed by which channel
        /// </summary>
        [DataMember]
        public string ConfirmedBy { get; set; }

        /// <summary>
        /// Notification confirmed With what action
        /// </summary>
        [DataMember]
        public string ConfirmedWith { get; set; }

        /// <summary>
        /// Notification confirmed date and MC time to server
        /// </summary>
        [DataMember]
        public DateTime? ConfirmedTimestamp { get; set; }

        /// <summary>
        /// Notification expire timespan
        /// </summary>
        /// <remarks>This property depreceted, use ExpiredTimestamp instead.</remarks>
        [DataMember]
        public TimeSpan ExpirationTimeout { get; set; }
    }

    /// <summary>
    /// Notification recipient details
    /// </summary>
    [DataContract(Namespace = "")]
    public class NotificationRecipient
    {
        /// <summary>
        /// Device Identifier
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Notification Identifier
        /// </summary>
        [DataMember]
        public Guid NotificationId { get; set; }

        /// <summary>
        /// Registration Id
        /// </summary>
        [DataMember]
        public Guid RegistrationId { get; set; }

        /// <summary>
        /// Recipient confirmed date time
        /// </summary>
        [DataMember]
        public DateTime? ConfirmedAt { get; set; }

        /// <summary>
        /// How the notification was confirmed
        /// </summary>
        [DataMember]
        public string ConfirmedWith { get; set; }

        /// <summary>
        /// The channel used to confirm notification
        /// </summary>
        [DataMember]
        public string ConfirmationChannel { get; set; }
    }

    /// <summary>
    /// Notification tracing information
    /// </summary>
    public class NotificationTraceInfo
    {
        /// <summary>
        /// This class has no DataContract attribute, unlike its neighbours, so each public property
        /// is serialized under its own name and renaming one changes the payload.
        /// </summary>
        public Guid NotificationId { get; set; }

        public Guid QueuedId { get; set; }

        public Guid RegistrationId { get; set; }

        public int SequenceNr { get; set; }

        public ReceiverTypes Channel { get; set; }

        public NotificationDeliveryState State { get; set; }

        public DateTime Scheduled { get; set; }

        /// <summary>
        /// Nullable, unlike Scheduled, so readers must handle a trace with no sent time.
        /// </summary>
        public DateTime? SentTimestamp { get; set; }

        public NotificationType Operation { get; set; }

        public string Details { get; set; }
    }

    /// <summary>
    /// Namespace is empty, as on the other contracts, so elements carry no XML namespace and
    /// changing it breaks existing callers.
    /// </summary>
    [DataContract(Namespace = "")]
    public class AcknowledgeData
    {
        /// <summary>
        /// Not marked Required, unlike ReplyData.Message, so a null or empty message passes
        /// validation here.
        /// </summary>
        [DataMember]
        public string Message { get; set; }
    }

    [DataContract(Namespace = "")]
    public class ReplyData
    {
        /// <summary>
        /// Required on a string rejects null and, by default, empty or whitespace-only text.
        /// </summary>
        [DataMember]
        [Required]
        public string Message { get; set; }
    }

    /// <summary>
    /// Inherits the Required rules on Priority, TimeSpan and Body, so an update that is validated
    /// must resend them even when only the confirmation option changes.
    /// </summary>
    [DataContract(Namespace = "")]
    public class NotificationUpdate : Notification
    {
        /// <summary>
        /// The wire name is "ConfirmationOption", not the property name, so the property can be
        /// renamed freely but changing Name breaks callers.
        /// </summary>
        [DataMember(Name = "ConfirmationOption")]
        public string ConfirmOption { get; set; }
    }

    #endregion EndPoint Data Contract

    #region EndPoint Contract

    /// <summary>
    /// A contract for managing notifications and querying their recipients.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// Adds a new unique notification for specific cid/app. If notification with this Id is already in the system, it is ignored.
        /// </summary>
        /// <param name="cid">Customer ID</param>
        /// <param name="appKey">Application Key</param>
        /// <param name="notification">Notification</param>
        /// <param name="optionalArguments">Optional Arguments</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        Task<NotificationResponse> AddAsync(string cid, string appKey, Notification notification, OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Adds a new unique notification for specific user. If notification with this Id is already in the system, it is ignored.
        /// </summary>
        /// <param name="userId">User Identifier</param>
        /// <param name="cid">Customer ID</param>
        /// <param name="appKey">Application Key</param>
        /// <param name="notification">Notification</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        Task<NotificationResponse> AddAsync(Guid userId, string cid, string appKey, Notification notification, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Adds a new unique notification for specific user. If notification with this Id is already in the system, it is ignored.
        /// </summary>
        /// <param name="registrationId">Registration Id</param>
        /// <param name="notification">Notification</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        Task<NotificationResponse> AddAsync(Guid registrationId, Notification notification, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// update existing notification
        /// </summary>
        /// <param name="notification">Notification</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        Task<NotificationResponse> UpdateAsync(NotificationUpdate notification, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Removes a notification by its globally unique identifier (GUID).
        /// </summary>
        /// <param name="id">Globally unique identifier</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        Task DeleteAsync(Guid id, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns the notification details for CID-APP combination or UserId in context.
        /// </summary>
        /// <param name="cid">Customer ID</param>
        /// <param name="appKey">Application Key</param>
        /// <param name="userId">User GUID</param>
        /// <param name="registrationId">Registration GUID, optional</param>
        /// <param name="optionalArguments">Optional Arguments</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        Task<IEnumerable<NotificationDetails>> GetAsync(string cid = null, string appKey = null, Guid userId = default(Guid), Guid registrationId = default(Guid), OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default(CancellationToken));


        /// <summary>
        /// Get notification detail by its GUID
        /// </summary>
        /// <returns>notification detail info</returns>
        Task<NotificationDetails> GetNotificationAsync(Guid id, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get notification recipients  by its GUID
        /// </summary>
        /// <param name="id">Notification GUID</param>
        /// <param name="optionalArguments">Optional Arguments</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        /// <returns>notification reciepients</returns>
        Task<IEnumerable<NotificationRecipient>> GetNotificationRecipientsAsync(Guid id, OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get notification traces by notificationId and queuedId
        /// </summary>
        /// <param name="notificationId">Notification GUID</param>
        /// <param name="queuedId">Queue Notification GUID</param>
        /// <param name="optionalArguments">Optional Arguments</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        Task<IEnumerable<NotificationTraceInfo>> GetNotificationTracesAsync(Guid notificationId, Guid? queuedId, OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Sends notification response to the caller
        /// </summary>
        /// <param name="registrationId">Registration Identifier</param>
        /// <param name="model">Notification Data</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        Task ReplyAsync(Guid registrationId, ReplyData model, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets queued notifications
        /// </summary>
        /// <param name="registrationId">Registration Identifier</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        Task<QueuedNotificationsResponse> DequeAsync(Guid registrationId, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Sends acknowledge notification to all.
        /// </summary>
        /// <param name="registrationId">Registration Identifier</param>
        /// <param name="model">Notification Data</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        Task<AcknowledgeResponse> AcknowledgeAsync(Guid registrationId, AcknowledgeData model, CancellationToken cancellationToken = default(CancellationToken));
    }

    #endregion EndPoint Contract
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.Authorization.Common;
using MiroNor.Common.Net;
using System.ServiceModel;
using System.ServiceModel.Web;
using static MiroNor.Common.Net.OptionalArguments;
using MiroNor.MessageCentre.Common;
using MiroNor.MessageCentre.Common.Models;
using static MiroNor.Common.Net.SecuredByAttribute;
using Module = MiroNor.MessageCentre.Common.Module;

namespace MiroNor.MessageCentre.API.Common
{
    /// <summary>
    /// Service contract definition
    /// </summary>
    [Version(1, 0)]
    [RouteHint("notifications")]
    [ServiceContract(Name = "Service")]
    [Summary("Service for managing something.")]
    [SecuredBy(Types.Default)]
    public interface INotificationServiceContract
    {
        /// <summary>
        /// Add a new notification to all devices register as userId, cid and appKey.
        /// </summary>
        /// <param name="cid">Message centre id</param>
        /// <param name="appKey">Application's key</param>
        /// <param name="notification">The new device registration object</param>
        /// <returns>An object containing basic information about created notification including its id.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "{cid}/{appKey}")]
        [AllowedRoles(new[] { Module.Roles.Administrator })]
        [OptArgs(typeof(UserInfo))]
        [Summary("Endpoint for sending a notification to a user base on user parameters to all registered devices for target cid and appKey")]
        [MinorVersion(0, "Added")]
        Task<NotificationResponse> AddAsync(string cid, string appKey, Notification notification);

        /// <summary>
        /// Add a new notification by userId.
        /// </summary>
        /// <param name="userId">user's id</param>
        /// <param name="cid">Message centre id</param>
        /// <param name="appKey">Application's key</param>
        /// <param name="notification">The new device registration object</param>
        /// <returns>An object containing basic information about created notification including its id.</returns>
        [OperationContract(Name = "AddAsyncByUserId")]
        [WebInvoke(Method = "POST", UriTemplate = "{cid}/{appKey}/{userId}")]
        [AllowedRoles(Roles = Module.Roles.Administrator)]
        [Summary("Endpoint for sending a notification to a userId on devices registered for target cid and appKey.")]
        [MinorVersion(0, "Added")]
        Task<NotificationResponse> AddAsync(Guid userId, string cid, string appKey, Notification notification);

        /// <summary>
        /// Add a new notification to a device by registrationId.
        /// </summary>
        /// <param name="registrationId">user's id</param>
        /// <param name="notification">The new device registration object</param>
        /// <returns>An object containing basic information about created notification including its id.</returns>
        [OperationContract(Name = "AddAsyncByRegistrationId")]
        [WebInvoke(Method = "POST", UriTemplate = "{registrationId}")]
        [AllowedRoles(Roles = Module.Roles.Administrator)]
        [Summary("Endpoint for sending a notification  to a target device and application by registrationId.")]
        [MinorVersion(0, "Added")]
        Task<NotificationResponse> AddAsync(Guid registrationId, Notification notification);

        /// <summary>
        /// Edit a pre-existing notification.
        /// </summary>
        /// <param name="notification">The device registration object containing the Id property as criteria and pre-existing notification modifications.</param>
        /// <returns>An object container information about the affected devices by the changes made.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "")]
        [AllowedRoles(new[] { Module.Roles.Administrator })]
        [Summary("Endpoint for updating an existing notification by Id.")]
        [MinorVersion(0, "Added")]
        Task<NotificationResponse> UpdateAsync(NotificationUpdate notification);

        /// <summary>
        /// Remove a notification by id.
        /// </summary>
        /// <param name="id">Notifications' Id</param>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "{id}")]
        [AllowedRoles(new[] { Module.Roles.Administrator })]
        [Summary("Remove a notification by id.")]
        [MinorVersion(0, "Added")]
        Task DeleteAsync(Guid id);

        /// <summary>
        /// Retrieves notification details based on additional parameters.
        /// </summary>
        /// <param name="cid">Message centre id</param>
        /// <param name="appKey">Application key</param>
        /// <param name="userId">user idenfication</param>
        /// <param name="registrationId">registration id</param>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "?cid={cid}&appKey={appKey}&userId={userId}&registrationId={registrationId}")]
        [AllowedRoles(new[] { Module.Roles.Reader, Module.Roles.Access })]
        [Summary("Get all notifications.")]
        [OptArgs(typeof(Filtering))]
        [OptArgs(typeof(Sorting))]
        [OptArgs(typeof(Paging))]
        [MinorVersion(0, "Added")]
        Task<IEnumerable<NotificationDetails>> GetAsync(string cid = null, string appKey = null, Guid userId = new Guid(), Guid registrationId = new Guid());

        /// <summary>
        /// Retrieves notification details based on id.
        /// </summary>
        /// <param name="id">Notifications' Id</param>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{id}/details")]
        [AllowedRoles(new[] { Module.Roles.Reader, Module.Roles.Access })]
        [Summary("Get notification details.")]
        [MinorVersion(0, "Added")]
        Task<NotificationDetails> GetNotificationAsync(Guid id);

        /// <summary>
        /// Retrieves notification recipients based on Id.
        /// </summary>
        /// <param name="id">Notifications' Id</param>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{id}/recipients")]
        [AllowedRoles(new[] { Module.Roles.Contributor })]
        [Summary("Get notification's recipients based on id.")]
        [OptArgs(typeof(Filtering))]
        [OptArgs(typeof(Sorting))]
        [OptArgs(typeof(Paging))]
        [MinorVersion(0, "Added")]
        Task<IEnumerable<NotificationRecipient>> GetNotificationRecipientsAsync(Guid id);

        /// <summary>
        /// Retrieves notification recipient traces based on Id.
        /// </summary>
        /// <param name="notificationId">Notifications' Id</param>
        /// <param name="queuedId">Queued Id</param>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{notificationId}/recipients/{queuedId}/trace")]
        [AllowedRoles(new[] { Module.Roles.Contributor })]
        [Summary("Get notification's recipient traces based on id.")]
        [OptArgs(typeof(Filtering))]
        [OptArgs(typeof(Sorting))]
        [OptArgs(typeof(Paging))]
        [MinorVersion(1, "Added")]
        Task<IEnumerable<NotificationTraceInfo>> GetNotificationTracesAsync(Guid notificationId, Guid queuedId);

        /// <summary>
        /// Confirm a notification by notification message.
        /// </summary>
        /// <param name="registrationId">user's id</param>
        /// <param name="model">The object container all properties related to the response object</param>
        /// <returns>No feedback expected.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "{registrationId}/reply")]
        [AllowedRoles(new[] { Module.Roles.Contributor })]
        [Summary("Confirm a notification by registrationId.")]
        [MinorVersion(0, "Added")]
        Task ReplyAsync(Guid registrationId, ReplyData model);

        /// <summary>
        /// Getting queued notifications
        /// </summary>
        /// <param name="registrationId">user's id</param>
        /// <returns>The <see cref="QueuedNotificationsResponse"/></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{registrationId}/queued")]
        [AllowedRoles(new[] { Module.Roles.Contributor })]
        [Summary("Getting queued notifications by registrationId.")]
        [MinorVersion(0, "Added")]
        Task<QueuedNotificationsResponse> DequeAsync(Guid registrationId);


        /// <summary>
        /// Acknowledge the notification
        /// </summary>
        /// <param name="registrationId">user's id</param>
        /// <param name="model">   The model</param>
        /// <returns>The <see cref="AcknowledgeResponse"/></returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "{registrationId}/ack")]
        [AllowedRoles(new[] { Module.Roles.Contributor })]
        [Summary("Acknowledge an notification by notification message.")]
        [MinorVersion(0, "Added")]
        Task<AcknowledgeResponse> AcknowledgeAsync(Guid registrationId, AcknowledgeData model);
    }
}

using MiroNor.Common.Annotations;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using MiroNor.MessageCentre.API.Common;
using MiroNor.MessageCentre.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.MessageCentre.API.Runtime
{
    /// <summary>
    /// Client for INotificationServiceContract. Each method describes the contract call with an
    /// expression and sends it through the IWebApiClient. Methods whose contract operation accepts
    /// optional arguments also take OptionalArguments, which are merged into the request options.
    /// </summary>
    public sealed class Client : INotificationService
    {
        private readonly IWebApiClient _client;
        private readonly RequestOptions _requestOptions;

        /// <param name="client">The <see cref="IWebApiClient"/> service in usage.</param>
        /// <param name="requestOptions">Request configuration options (e.g., route and version prefix).</param>
        /// <param name="prependRouteAndVersionPrefix">If set, before sending the request ensures that the final URI is ".../v[xxx]/[route]" by the prepending all request URIs with the route and version values.</param>
        public Client([NotNull] IWebApiClient client, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = false)
        {
            // The route and version prefix come from INotificationServiceContract and are added
            // only when prependRouteAndVersionPrefix is set. Otherwise the options are used as
            // given.
            _client = client;
            _requestOptions = requestOptions.Clone();
            if (prependRouteAndVersionPrefix)
                _requestOptions = _requestOptions.OrNew()
                                                 .AddRoutePrefix<INotificationServiceContract>()
                                                 .WithVersionPrefix<INotificationServiceContract>();
        }

        /// <param name="client">The <see cref="IWebApiClient"/> service in usage.</param>
        /// <param name="relativeOrAbsoluteUri">Reserved API Global URL where the service is hosted.</param>
        /// <param name="requestOptions">Request configuration options (e.g., route and version prefix).</param>
        /// <param name="prependRouteAndVersionPrefix">If set, before sending the request ensures that the final URI is "[absoluteUri]/v[xxx]/[route]" by the prepending all request URIs with the route and version values.</param>
        public Client([NotNull] IWebApiClient client, Uri relativeOrAbsoluteUri, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = false)
            : this(client.WithAddress(relativeOrAbsoluteUri), requestOptions, prependRouteAndVersionPrefix)
        {
        }

        #region INotificationService Members

        public Task<NotificationResponse> AddAsync(string cid, string appKey, Notification notification, OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default)
        {
            // OptionalArguments are merged into the stored options for this request only. The
            // contract allows UserInfo as optional arguments for this operation.
            return _client.InvokeAsync<INotificationServiceContract, NotificationResponse>(_ => _.AddAsync(cid, appKey, notification), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken)
                          .GetResponseAsync();
        }

        public Task<NotificationResponse> AddAsync(Guid userId, string cid, string appKey, Notification notification, CancellationToken cancellationToken = default)
        {
            // The contract names this overload AddAsyncByUserId. That name tells it apart from the
            // other AddAsync operations, which share the method name.
            return _client.InvokeAsync<INotificationServiceContract, NotificationResponse>(_ => _.AddAsync(userId, cid, appKey, notification), _requestOptions, cancellationToken)
                          .GetResponseAsync();
        }

        public Task<NotificationResponse> AddAsync(Guid registrationId, Notification notification, CancellationToken cancellationToken = default)
        {
            // Maps to the AddAsyncByRegistrationId operation, which posts to the route
            // {registrationId} alone.
            return _client.InvokeAsync<INotificationServiceContract, NotificationResponse>(contract => contract.AddAsync(registrationId, notification), _requestOptions, cancellationToken)
                          .GetResponseAsync();
        }

        public Task<NotificationResponse> UpdateAsync(NotificationUpdate notification, CancellationToken cancellationToken = default)
        {
            // Posts to the empty route; the Id inside notification selects which notification
            // changes.
            return _client.InvokeAsync<INotificationServiceContract, NotificationResponse>(contract => contract.UpdateAsync(notification), _requestOptions, cancellationToken)
                          .GetResponseAsync();
        }

        public Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
        {
            // The operation returns no body, so the response is only validated rather than read.
            return _client.InvokeAsync<INotificationServiceContract>(contract => contract.DeleteAsync(id), _requestOptions, cancellationToken)
                          .ValidateAsync();
        }

        /// <summary>
        /// Returns the notification details for CID-APP combination or UserId in context.
        /// </summary>
        /// <param name="cid">Customer ID</param>
        /// <param name="appKey">Application Key</param>
        /// <param name="userId">User GUID</param>
        /// <param name="registrationId">Registration GUID, optional</param>
        /// <param name="optionalArguments">Optional Arguments</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        public Task<IEnumerable<NotificationDetails>> GetAsync(string cid = null, string appKey = null, Guid userId = default, Guid registrationId = default, OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default)
        {
            // The defaults match the contract's defaults: null strings and Guid.Empty for userId
            // and registrationId. All four are always placed in the query string.
            return _client.InvokeAsync<INotificationServiceContract, IEnumerable<NotificationDetails>>(_ => _.GetAsync(cid, appKey, userId, registrationId), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken)
                          .GetResponseAsync();
        }

        /// <summary>
        /// Get notification detail by its GUID
        /// </summary>
        /// <returns>notification detail info</returns>
        public Task<NotificationDetails> GetNotificationAsync(Guid id, CancellationToken cancellationToken = default)
        {
            return _client.InvokeAsync<INotificationServiceContract, NotificationDetails>(_ => _.GetNotificationAsync(id), _requestOptions, cancellationToken)
                          .GetResponseAsync();
        }

        /// <summary>
        /// Get notification recipients  by its GUID
        /// </summary>
        /// <param name="id">Notification GUID</param>
        /// <param name="optionalArguments">Optional Arguments</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        /// <returns>notification reciepients</returns>
        public Task<IEnumerable<NotificationRecipient>> GetNotificationRecipientsAsync(Guid id, OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default)
        {
            return _client.InvokeAsync<INotificationServiceContract, IEnumerable<NotificationRecipient>>(_ => _.GetNotificationRecipientsAsync(id), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken)
                          .GetResponseAsync();
        }

        /// <summary>
        /// Get notification traces by notificationId and queuedId
        /// </summary>
        /// <param name="notificationId">Notification GUID</param>
        /// <param name="queuedId">Queue Notification GUID</param>
        /// <param name="optionalArguments">Optional Arguments</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        public Task<IEnumerable<NotificationTraceInfo>> GetNotificationTracesAsync(Guid notificationId, Guid? queuedId, OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default)
        {
            // The contract takes a non-nullable Guid. A null queuedId is therefore sent as
            // Guid.Empty, giving the route
            // {notificationId}/recipients/00000000-0000-0000-0000-000000000000/trace.
            return _client.InvokeAsync<INotificationServiceContract, IEnumerable<NotificationTraceInfo>>(_ => _.GetNotificationTracesAsync(notificationId, queuedId ?? Guid.Empty), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken)
                          .GetResponseAsync();
        }

        /// <summary>
        /// Sends notification response to the caller
        /// </summary>
        /// <param name="registrationId">Registration Identifier</param>
        /// <param name="model">Notification Data</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        public Task ReplyAsync(Guid registrationId, ReplyData model, CancellationToken cancellationToken = default)
        {
            // No response body is expected, so the response is only validated.
            return _client.InvokeAsync<INotificationServiceContract>(contract => contract.ReplyAsync(registrationId, model), _requestOptions, cancellationToken)
                          .ValidateAsync();
        }

        /// <summary>
        /// Gets queued notifications
        /// </summary>
        /// <param name="registrationId">Registration Identifier</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        public Task<QueuedNotificationsResponse> DequeAsync(Guid registrationId, CancellationToken cancellationToken = default)
        {
            // Each call sends a GET to {registrationId}/queued.
            return _client.InvokeAsync<INotificationServiceContract, QueuedNotificationsResponse>(contract => contract.DequeAsync(registrationId), _requestOptions, cancellationToken)
                          .GetResponseAsync();
        }

        /// <summary>
        /// Sends acknowledge notification to all.
        /// </summary>
        /// <param name="registrationId">Registration Identifier</param>
        /// <param name="model">Notification Data</param>
        /// <param name="cancellationToken">Async operation cancellation token</param>
        public Task<AcknowledgeResponse> AcknowledgeAsync(Guid registrationId, AcknowledgeData model, CancellationToken cancellationToken = default)
        {
            return _client.InvokeAsync<INotificationServiceContract, AcknowledgeResponse>(contract => contract.AcknowledgeAsync(registrationId, model), _requestOptions, cancellationToken)
                          .GetResponseAsync();
        }

        #endregion
    }
}

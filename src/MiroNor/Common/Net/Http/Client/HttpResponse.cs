using System;
using System.Net.Http;
using System.Threading.Tasks;
using MiroNor.Common.Net.Http.Fault;

namespace MiroNor.Common.Net.Http.Client
{
    /// <summary>
    /// Represents a HTTP response without content
    /// </summary>
    public class HttpResponse : HttpResponseMessage
    {
        internal HttpResponse(HttpResponseMessage response) {
            this.StatusCode = response.StatusCode;
            this.ReasonPhrase = response.ReasonPhrase;

            this.RequestMessage = response.RequestMessage;
            this.Version = response.Version;

            // The HttpContent instance is shared with the wrapped response, not copied, so
            // disposing either message disposes the content both of them see.
            this.Content = response.Content;
            // Only the response headers need copying; content headers travel with the shared
            // Content object. TryAddWithoutValidation keeps values the source already accepted
            // from being re-validated and rejected here.
            foreach (var headersKvp in response.Headers) {
                this.Headers.TryAddWithoutValidation(headersKvp.Key, headersKvp.Value);
            }

            // UserData comes from the request message's properties, so it is null when the wrapped
            // response carries no RequestMessage.
            this.UserData = this.RequestMessage?.GetProperty(RuntimeProperties.UserData).GetValueOrDefault();
        }

        internal HttpResponse(HttpResponseMessage response, IFaultInfo faultInfo) : this(response) {
            this.FaultInfo = faultInfo;
        }

        /// <summary>
        /// Gets a value indicating whether this instance faulted.
        /// </summary>
        /// <value><c>true</c> if this instance faulted; otherwise, <c>false</c>.</value>
        public bool IsFaulted => this.FaultInfo != null;

        /// <summary>
        /// Gets the fault information.
        /// </summary>
        /// <value>The fault information.</value>
        public IFaultInfo FaultInfo { get; set; }

        /// <summary>
        /// Gets or sets the user data.
        /// </summary>
        /// <value>The user data.</value>
        public object UserData { get; set; }
    }

    /// <summary>
    /// Represents a HTTP response with content.
    /// </summary>
    /// <typeparam name="TContent">Type of the content.</typeparam>
    /// <seealso cref="HttpResponse" />
    public sealed class HttpResponse<TContent> : HttpResponse
    {
        private HttpResponse(HttpResponseMessage response, TContent content) : base(response) {
            // This hides the base Content; code holding an HttpResponse or HttpResponseMessage
            // reference still sees the raw HttpContent, not the deserialized value.
            this.Content = content;
        }

        private HttpResponse(HttpResponseMessage response, IFaultInfo faultInfo) : base(response, faultInfo) {
            // A faulted response never carries content: null for reference types, zero or default
            // for value types.
            this.Content = default(TContent);
        }

        /// <summary>
        /// Gets the content. If the response is <see cref="HttpResponse.IsFaulted"/> this value will be the default(TContent).
        /// </summary>
        /// <value>The content.</value>
        public new TContent Content { get; }

        internal static HttpResponse<TContent> From(HttpResponseMessage responseMessage, TContent content) =>
            new HttpResponse<TContent>(responseMessage, content);

        internal static HttpResponse<TContent> From(HttpResponseMessage responseMessage, IFaultInfo faultInfo) =>
            new HttpResponse<TContent>(responseMessage, faultInfo);
    }

    /// <summary>
    /// Provides extension methods for <see cref="HttpResponse" /> and <see cref="HttpResponse{TContent}" />.
    /// </summary>
    public static class HttpResponseTaskExtensions
    {
        /// <summary>
        /// Awaits the response task, validates the <see cref="HttpResponse{TContent}" /> and returns the raw content.
        /// </summary>
        /// <typeparam name="T">Type of the expected content</typeparam>
        /// <param name="request">The request.</param>
        /// <returns>
        /// Returns the content of the <see cref="HttpResponse{TContent}" /> if the operation was successful, if an
        /// fault was detected, it will be thrown as an exception.
        /// </returns>
        public static async Task<T> GetResponseAsync<T>(this Task<HttpResponse<T>> request) {
            // ConfigureAwait(false) avoids resuming on a captured synchronization context, so a
            // caller blocking on this task cannot deadlock it.
            var response = await request.ConfigureAwait(false);
            if (!response.IsFaulted) {
                return response.Content;
            }

            // Faults surface as exceptions only here and in ValidateAsync; code reading
            // HttpResponse directly must check IsFaulted itself.
            throw response.FaultInfo.AsException();
        }

        /// <summary>
        /// Awaits the response task, validates the response.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>If an fault was detected, it will be thrown as an exception.</returns>
        public static async Task ValidateAsync(this Task<HttpResponse> request) {
            var response = await request.ConfigureAwait(false);
            if (response.IsFaulted) {
                throw response.FaultInfo.AsException();
            }
        }
    }
}

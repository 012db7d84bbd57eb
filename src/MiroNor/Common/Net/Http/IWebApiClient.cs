/*
 * High-level web API client that offers verb helpers, sends WebApiRequest objects and reports
 * failures through RequestFailed. Request behaviors adjust the request context before sending, for
 * example its timeout and default headers. Response behaviors are registered per HTTP status code.
 */
using MiroNor.Common.Net.Http.Behaviors;

namespace MiroNor.Common.Net.Http
{
    using System;
    using System.Net;
    using System.Threading.Tasks;

    public interface IWebApiClient
    {
        event Action<Exception> RequestFailed;

        Task<HttpResponse<TResponse>> GetAsync<TResponse>(string requestUrl, RequestOptions options = null);

        Task<HttpResponse> PutAsync(string requestUrl, object data, RequestOptions options = null);

        Task<HttpResponse<TResponse>> PutAsync<TResponse>(string requestUrl, object data, RequestOptions options = null);

        Task<HttpResponse> PostAsync(string requestUrl, object data, RequestOptions options = null);

        Task<HttpResponse<TResponse>> PostAsync<TResponse>(string requestUrl, object data, RequestOptions options = null);

        Task<HttpResponse> DeleteAsync(string requestUrl, RequestOptions options = null);

        Task<HttpResponse> PerformRequestAsync(WebApiRequest request);

        Task<HttpResponse<TResponse>> PerformRequestAsync<TResponse>(WebApiRequest request);

        void AddResponseBehavior(HttpStatusCode statusCode, IWebApiResponseBehavior behavior);

        bool RemoveResponseBehavior(HttpStatusCode statusCode, IWebApiResponseBehavior behavior);

        void AddRequestBehavior(IWebApiRequestBehavior behavior);

        /// <summary>
        /// Removal takes either an instance or a type Reference marker, as the timeout extensions
        /// pass.
        /// </summary>
        bool RemoveRequestBehavior(IWebApiRequestBehavior behavior);
    }
}

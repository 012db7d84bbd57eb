/*
 * Verb-level helpers over a request URL with optional options and cancellation. The generic
 * overloads read the response body as TResponse, while the others return an untyped HttpResponse.
 * Put and Post take a data object as the request payload; Get and Delete take none.
 */
using System.Threading.Tasks;

namespace MiroNor.Common.Net.Http.Client
{
    using System.Threading;

    public interface IWebClientOperations
    {
        Task<HttpResponse<TResponse>> GetAsync<TResponse>(string requestUrl, RequestOptions options = null, CancellationToken cancellation = default);

        Task<HttpResponse> PutAsync(string requestUrl, object data, RequestOptions options = null, CancellationToken cancellation = default);

        Task<HttpResponse<TResponse>> PutAsync<TResponse>(string requestUrl, object data, RequestOptions options = null, CancellationToken cancellation = default);

        Task<HttpResponse> PostAsync(string requestUrl, object data, RequestOptions options = null, CancellationToken cancellation = default);

        Task<HttpResponse<TResponse>> PostAsync<TResponse>(string requestUrl, object data, RequestOptions options = null, CancellationToken cancellation = default);

        Task<HttpResponse> DeleteAsync(string requestUrl, RequestOptions options = null, CancellationToken cancellation = default);
    }
}

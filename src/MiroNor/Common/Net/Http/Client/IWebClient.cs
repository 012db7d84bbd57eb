/*
 * Low-level client that sends prepared HttpRequestMessages through registered processors. Request
 * processors are added by instance and removed by type. Response processors are registered per
 * HTTP status code. Sending returns either an untyped or a typed HttpResponse.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.Net.Http.Client
{
    using System.Net;

    public interface IWebClient
    {
        void AddRequestProcessor<TProcessor>(TProcessor processor) where TProcessor : IRequestProcessor;

        bool RemoveRequestProcessor<TProcessor>() where TProcessor : IRequestProcessor;

        /// <summary>
        /// Registration is per status code, so a processor for one code does not see responses with
        /// other codes.
        /// </summary>
        void AddResponseBehavior<TProcessor>(HttpStatusCode statusCode, TProcessor processor) where TProcessor : IResponseProcessor;

        bool RemoveResponseBehavior<TProcessor>(HttpStatusCode statusCode) where TProcessor : IResponseProcessor;

        Task<HttpResponse> PerformRequestAsync(HttpRequestMessage request, RequestOptions options = null, CancellationToken cancellation = default);

        Task<HttpResponse<TRet>> PerformRequestAsync<TRet>(HttpRequestMessage request, RequestOptions options = null, CancellationToken cancellation = default);
    }
}

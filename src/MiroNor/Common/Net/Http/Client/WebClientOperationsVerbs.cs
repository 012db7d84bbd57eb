/*
 * Implements the HTTP verb helpers. Each builds a request message with CreateRequest and hands it
 * to the client's PerformRequestAsync with the same options and cancellation token; the generic
 * forms read the response as TResponse.
 */
namespace MiroNor.Common.Net.Http.Client
{
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;

    public static partial class WebClientOperations
    {
        private sealed partial class WebClientOperationsImpl
        {
            public Task<HttpResponse<TResponse>> GetAsync<TResponse>(string requestUrl, RequestOptions options = null, CancellationToken cancellation = default)
            {
                // GET and DELETE pass no data, so their requests never carry a body.
                return _client.PerformRequestAsync<TResponse>(CreateRequest(HttpMethod.Get, requestUrl, null, options), options, cancellation);
            }

            public Task<HttpResponse> PutAsync(string requestUrl, object data, RequestOptions options = null, CancellationToken cancellation = default)
            {
                return _client.PerformRequestAsync(CreateRequest(HttpMethod.Put, requestUrl, data, options), options, cancellation);
            }

            public Task<HttpResponse<TResponse>> PutAsync<TResponse>(string requestUrl, object data, RequestOptions options = null, CancellationToken cancellation = default)
            {
                return _client.PerformRequestAsync<TResponse>(CreateRequest(HttpMethod.Put, requestUrl, data, options), options, cancellation);
            }

            public Task<HttpResponse> PostAsync(string requestUrl, object data, RequestOptions options = null, CancellationToken cancellation = default)
            {
                return _client.PerformRequestAsync(CreateRequest(HttpMethod.Post, requestUrl, data, options), options, cancellation);
            }

            public Task<HttpResponse<TResponse>> PostAsync<TResponse>(string requestUrl, object data, RequestOptions options = null, CancellationToken cancellation = default)
            {
                return _client.PerformRequestAsync<TResponse>(CreateRequest(HttpMethod.Post, requestUrl, data, options), options, cancellation);
            }

            public Task<HttpResponse> DeleteAsync(string requestUrl, RequestOptions options = null, CancellationToken cancellation = default)
            {
                return _client.PerformRequestAsync(CreateRequest(HttpMethod.Delete, requestUrl, null, options), options, cancellation);
            }

            /// <summary>
            /// Builds one request: the response format, if any, becomes the Accept header, and
            /// non-null data becomes the body in the request format. With null options there is no
            /// Accept header, and data is converted with MediaType.Unspecified.
            /// </summary>
            private static HttpRequestMessage CreateRequest(HttpMethod method, string requestUrl, object data, RequestOptions options)
            {
                var request = new HttpRequestMessage(method, requestUrl);
                // Null options count as no response format.
                var responseFormat = options?.ResponseFormat ?? MediaType.Unspecified;
                if (responseFormat != MediaType.Unspecified)
                {
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(responseFormat.AsMediaTypeString()));
                }

                // Null data leaves Content unset, so a PUT or POST with null data is sent without
                // a body.
                if (data != null)
                {
                    request.Content = data.ToHttpContent(options?.RequestFormat ?? MediaType.Unspecified);
                }

                return request;
            }
        }
    }
}

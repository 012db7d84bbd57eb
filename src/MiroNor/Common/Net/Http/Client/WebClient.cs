/*
 * Sends HTTP requests through chains of pluggable request and response processors. A client can be
 * layered over another, from which it inherits the HttpClient and any processors it does not
 * override. PerformRequestAsync builds an operation context, adding option headers and extra query
 * arguments to the request. SendRequestAsync then runs the request processors in Order, sends the
 * request, and runs the response processors registered for the returned status code; any of these
 * may stop the chain or ask for a retry. Finally a status of 400 or above is read as
 * ResponseContent, while typed calls deserialize the body into TRet.
 */
namespace MiroNor.Common.Net.Http.Client
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Collections;
    using MiroNor.Common.Extensions;
    using Fault;
    using Formatting;

    public class WebClient : IWebClient
    {
        /// <summary>
        /// Null when this client is layered over another without a handler of its own;
        /// GetHttpClient then uses the wrapped client's.
        /// </summary>
        private readonly HttpClient _client;
        /// <summary>
        /// Client whose HttpClient and processors this one falls back to; null for a standalone
        /// client.
        /// </summary>
        private readonly WebApiClient _wrapped;
        private readonly IMessageFormatter _messageFormatter;
        /// <summary>
        /// Request processors keyed by type, so there is at most one per type on each client.
        /// </summary>
        private readonly TypeDictionary<IRequestProcessor> _requestProcessors = new TypeDictionary<IRequestProcessor>();

        /// <summary>
        /// Response processors grouped by status code, with each group keyed by processor type;
        /// GetOrAdd creates a group on first registration.
        /// </summary>
        private readonly ConcurrentDictionary<System.Net.HttpStatusCode, TypeDictionary<IResponseProcessor>>
        _responseProcessors =
            new ConcurrentDictionary<System.Net.HttpStatusCode, TypeDictionary<IResponseProcessor>>();

        internal WebClient(HttpMessageHandler handler = null, IMessageFormatter messageFormatter = null)
        {
            // A supplied handler is not disposed with the HttpClient, so its owner stays
            // responsible for it.
            _client = (handler == null) ? new HttpClient() : new HttpClient(handler, disposeHandler: false);
            _messageFormatter = messageFormatter ?? new RuntimeContext();
        }

        internal WebClient(WebApiClient wrapped, HttpMessageHandler handler = null, IMessageFormatter messageFormatter = null)
        {
            _wrapped = wrapped;
            // Without a handler no HttpClient is created here, and the wrapped client's is used
            // instead.
            _client = (handler == null) ? null : new HttpClient(handler, disposeHandler: false);
            _messageFormatter = messageFormatter ?? wrapped._messageFormatter;
        }

        public static WebClient New(HttpMessageHandler handler = null)
        {
            return new WebClient(handler);
        }

        private HttpClient GetHttpClient()
        {
            // Walks down the wrapper chain to the first client that owns an HttpClient.
            return _client ?? _wrapped.GetHttpClient();
        }

        private IEnumerable<IRequestProcessor> GetRequestProcessors()
        {
            IEnumerable<IRequestProcessor> processors = _requestProcessors.Values;
            if (_wrapped != null)
            {
                // A wrapped processor whose type is also registered here is dropped, so the local
                // one overrides it; for example, a local TimeoutRequestBehavior replaces the
                // wrapped client's.
                processors = processors.Concat(_wrapped.GetRequestProcessors()
                    .WhereNot(p => _requestProcessors.Contains(p.GetType())));
            }

            // OrderBy is stable, so processors with equal Order run local ones first, then wrapped
            // ones.
            return processors.OrderBy(p => p.Order);
        }

        private IEnumerable<IResponseProcessor> GetResponseProcessors(System.Net.HttpStatusCode statusCode)
        {
            TypeDictionary<IResponseProcessor> registrations;
            IEnumerable<IResponseProcessor> processors;
            if (_responseProcessors.TryGetValue(statusCode, out registrations))
            {
                processors = registrations.Values;
                if (_wrapped != null)
                {
                    processors = processors.Concat(
                        _wrapped.GetResponseProcessors(statusCode)
                            .WhereNot(p => registrations.Contains(p.GetType())));
                }
            }
            else
            {
                // With nothing registered here for this status, the wrapped client's chain is used
                // unchanged.
                processors = (_wrapped == null) ? Enumerable.Empty<IResponseProcessor>() : _wrapped.GetResponseProcessors(statusCode);
            }

            return processors.OrderBy(p => p.Order);
        }

        private ClientOperationContext CreateOperationContext(HttpRequestMessage request, RequestOptions options)
        {
            if (options?.UserData != null)
            {
                // UserData rides on the request as a property, so processors can reach it and
                // retry copies keep it.
                request.SetProperty(RuntimeProperties.UserData, options.UserData);
            }

            var context = new ClientOperationContext { OutgoingRequest = request, RequestOptions = options };
            if (options != null)
            {
                if (options.HasHeaders)
                {
                    foreach (var header in options.Headers)
                    {
                        // Option headers go on before any request processor runs.
                        context.OutgoingRequest.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }

                if (options.HasAdditionalQueryArguments)
                {
                    NameValueCollection queryArguments = options.AdditionalQueryArguments;
                    var uriBuilder = new UriBuilder(context.OutgoingRequest.RequestUri);
                    // The Query getter includes the leading '?', which is stripped before new
                    // pairs are appended and the result is assigned back.
                    string query = uriBuilder.Query.TrimStart('?');
                    // No separator goes before the first new pair when the existing query is
                    // empty.
                    var separator = string.IsNullOrWhiteSpace(query) ? "" : "&";
                    foreach (var queryKey in queryArguments.AllKeys)
                    {
                        var values = queryArguments.GetValues(queryKey);
                        foreach (var value in values)
                        {
                            // Keys and values are escaped, and a multi-valued key adds one pair
                            // per value. For example, ?a=1 with b=[2,3] becomes a=1&b=2&b=3.
                            query += separator + Uri.EscapeDataString(queryKey) + "=" + Uri.EscapeDataString(value);
                            separator = "&";
                        }
                    }

                    uriBuilder.Query = query;

                    context.OutgoingRequest.RequestUri = uriBuilder.Uri;
                }
            }

            return context;
        }

        private async Task SendRequestAsync(CancellationToken cancellation, ClientOperationContext context, int attempt = 0)
        {
            // Request processors run again on every attempt, on the request being sent at that
            // point.
            foreach (var processor in GetRequestProcessors())
            {
                await processor.ProcessAsync(context);
            }

            context.IncomingResponse = await GetHttpClient().SendAsync(context.OutgoingRequest, cancellation);
            // Ties the response to the request actually sent, which after a retry is the copy.
            context.IncomingResponse.RequestMessage = context.OutgoingRequest;
            foreach (var processor in GetResponseProcessors(context.IncomingResponse.StatusCode))
            {
                var result = await processor.ProcessAsync(context);
                // A retry happens only while attempt is below MaxRetries, using default options
                // when none were given. For example, MaxRetries 2 allows attempts 0, 1 and 2,
                // which is up to three sends. After a retry, the remaining processors for this
                // response are skipped, because the nested call ran its own.
                if (result == ResponseProcessorAction.Retry && attempt < (context.RequestOptions ?? new RequestOptions()).MaxRetries)
                {
                    context.OutgoingRequest = CopyRequest(context.OutgoingRequest);
                    await SendRequestAsync(cancellation, context, attempt + 1);
                    break;
                }

                if (result == ResponseProcessorAction.Break)
                {
                    break;
                }
            }
        }

        // a sent request message cannot be sent again
        private static HttpRequestMessage CopyRequest(HttpRequestMessage request)
        {
            // The Content instance is shared, not copied, so the retry sends the same content
            // object.
            var copy = new HttpRequestMessage(request.Method, request.RequestUri) { Content = request.Content, Version = request.Version };
            foreach (var header in request.Headers)
            {
                copy.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            // Properties, including UserData and any set by processors, carry over to the copy.
            foreach (var property in request.Properties)
            {
                copy.Properties[property.Key] = property.Value;
            }

            return copy;
        }

        public async Task<HttpResponse> PerformRequestAsync(
            HttpRequestMessage request,
            RequestOptions options = null,
            CancellationToken cancellation = default)
        {
            var context = CreateOperationContext(request, options);
            await SendRequestAsync(cancellation, context);
            // An error status is read as ResponseContent with the status code stamped on, and the
            // raw response is kept alongside it.
            if ((int)context.IncomingResponse.StatusCode >= 400)
            {
                var content =
                    (ResponseContent)
                        await _messageFormatter.DeserializeAsync(context.IncomingResponse, typeof(ResponseContent));
                content.StatusCode = context.IncomingResponse.StatusCode;
                return new HttpResponse(context.IncomingResponse, content);
            }

            return new HttpResponse(context.IncomingResponse);
        }

        public async Task<HttpResponse<TRet>> PerformRequestAsync<TRet>(
            HttpRequestMessage request,
            RequestOptions options = null,
            CancellationToken cancellation = default)
        {
            var context = CreateOperationContext(request, options);
            await SendRequestAsync(cancellation, context);
            if ((int)context.IncomingResponse.StatusCode >= 400)
            {
                var content =
                    (ResponseContent)
                        await _messageFormatter.DeserializeAsync(context.IncomingResponse, typeof(ResponseContent));
                content.StatusCode = context.IncomingResponse.StatusCode;
                return HttpResponse<TRet>.From(context.IncomingResponse, content);
            }

            // Deserialization failures and type mismatches are not thrown; they come back inside
            // the response as an HttpException.
            try
            {
                var result = await _messageFormatter.DeserializeAsync(context.IncomingResponse, typeof(TRet));
                // The is-check is false for null, so a body that deserializes to null is reported
                // as the wrong type.
                if (result is TRet)
                {
                    var content = (TRet)result;
                    return HttpResponse<TRet>.From(context.IncomingResponse, content);
                }

                return HttpResponse<TRet>.From(
                    context.IncomingResponse,
                    new HttpException(
                        $"Response content was not the intended type '{typeof(TRet)}' ({result?.GetType()}",
                        context.IncomingResponse));
            }
            catch (Exception ex)
            {
                return HttpResponse<TRet>.From(context.IncomingResponse, new HttpException("Caught error during deserializing response!", ex));
            }
        }

        public void AddRequestProcessor<TProcessor>(TProcessor processor)
            where TProcessor : IRequestProcessor
        {
            // Stored under the processor's type, so a later processor of the same type on this
            // client takes its place.
            _requestProcessors.Set(processor);
        }

        public bool RemoveRequestProcessor<TProcessor>()
            where TProcessor : IRequestProcessor
        {
            IRequestProcessor _;
            // Removes only this client's own registration; a processor of that type on the wrapped
            // client still applies.
            return _requestProcessors.TryRemove(typeof(TProcessor), out _);
        }

        public void AddResponseBehavior<TProcessor>(System.Net.HttpStatusCode statusCode, TProcessor processor)
            where TProcessor : IResponseProcessor
        {
            var statusBehaviors = _responseProcessors.GetOrAdd(statusCode, _ => new TypeDictionary<IResponseProcessor>());
            statusBehaviors.Set(processor);
        }

        public bool RemoveResponseBehavior<TProcessor>(System.Net.HttpStatusCode statusCode)
            where TProcessor : IResponseProcessor
        {
            TypeDictionary<IResponseProcessor> statusBehaviors;
            IResponseProcessor _;
            // Returns false when nothing is registered for the status or no processor of that type
            // is in its group.
            return _responseProcessors.TryGetValue(statusCode, out statusBehaviors)
                   && statusBehaviors.TryRemove(typeof(TProcessor), out _);
        }

        public void Dispose()
        {
            // Disposes only an HttpClient this instance created; a wrapped client's stays open,
            // and passed-in handlers are left to their owner.
            _client?.Dispose();
        }
    }
}

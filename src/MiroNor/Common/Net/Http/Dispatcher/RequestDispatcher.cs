/*
 * Routes incoming HTTP requests to methods on registered service contract objects, choosing the
 * method by HTTP method and URI template. Services and processors are registered first. Prepare
 * then validates every operation and freezes the tables, and only then does SendAsync serve
 * requests. For each request, SendAsync selects the operation and runs the received processors. It
 * then binds parameters from the URI and, if needed, the body, and runs the pre-request
 * processors. Next it invokes the operation, builds the response, copies pending headers from
 * HttpRequestContext.Current and runs the post-request processors. Exceptions raised once the
 * request has been logged become error responses, and the Utils helper joins a registration prefix
 * onto an operation's template.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Net.Http.Builder;
using MiroNor.Common.Net.Http.Conversion;
using MiroNor.Common.Net.Http.Descriptors;
using MiroNor.Common.Net.Http.Formatting;

namespace MiroNor.Common.Net.Http.Dispatcher
{
    public sealed class RequestDispatcher : HttpMessageHandler
    {
        private readonly Uri _baseUri;
        /// <summary>
        /// The three processor lists run at separate stages of SendAsync: after matching, after
        /// parameter binding, and after the response is built.
        /// </summary>
        private readonly List<IRequestProcessor> _receivedRequestProcessors = new List<IRequestProcessor>();
        private readonly List<IRequestProcessor> _preRequestProcessors = new List<IRequestProcessor>();
        private readonly List<IRequestProcessor> _postRequestProcessors = new List<IRequestProcessor>();
        /// <summary>
        /// One table per HTTP method. Each entry's value is a Tuple of the operation descriptor and
        /// the service instance, which Prepare and SelectOperation cast back to that exact type.
        /// </summary>
        private readonly Dictionary<HttpMethod, UriTemplateTable> _dispatchTables = new Dictionary<HttpMethod, UriTemplateTable>();
        /// <summary>
        /// Splits the dispatcher's life into a registration phase, where adds are allowed, and a
        /// serving phase, where requests are allowed.
        /// </summary>
        private readonly Flag _prepared = new Flag();
        /// <summary>
        /// Supplies the builder for error responses when a request fails before its operation's own
        /// builder has been obtained.
        /// </summary>
        private readonly Lazy<IResponseBuilder> _errorResponseBuilder;
        private readonly IOperationDescriptorFactory _operationDescriptorFactory;
        private readonly IResponseBuilderFactory _responseBuilderFactory;
        private readonly IMessageFormatter _messageFormatter;
        private readonly ITypeConverter _typeConverter;
        private readonly ILogContext _log;
        private readonly ILogContext _requestsLogContext;

        /// <summary>
        /// Uses one new RuntimeContext for all four collaborator roles.
        /// </summary>
        public RequestDispatcher(string baseUri, ILogContextFactory logFactory = null!) : this(baseUri, new RuntimeContext(), logFactory)
        {
        }

        /// <summary>
        /// The single runtimeContext must serve as descriptor factory, response builder factory,
        /// formatter and type converter at once.
        /// </summary>
        public RequestDispatcher(string baseUri, IRuntimeContext runtimeContext, ILogContextFactory logFactory = null!)
            : this(baseUri, runtimeContext, runtimeContext, runtimeContext, runtimeContext, logFactory)
        {
        }

        public RequestDispatcher(string baseUri, IOperationDescriptorFactory operationDescriptorFactory, IResponseBuilderFactory responseBuilderFactory, IMessageFormatter messageFormatter, ITypeConverter typeConverter, ILogContextFactory logFactory = null!)
        {
            // The base URI must be absolute, because the Uri(string) constructor throws on a
            // relative string.
            _baseUri = new Uri(baseUri);
            _log = Logging.CreateChild(Logging.Create(logFactory ?? LogContextFactory.Null, "RequestDispatcher"), _baseUri.AbsoluteUri);
            _requestsLogContext = Logging.CreateChild(_log, "Requests");
            _operationDescriptorFactory = operationDescriptorFactory;
            _responseBuilderFactory = responseBuilderFactory;
            _messageFormatter = messageFormatter;
            _typeConverter = typeConverter;
            // Built lazily, so the error builder is only requested from the factory the first time
            // it is needed.
            _errorResponseBuilder = new Lazy<IResponseBuilder>(
                () => responseBuilderFactory.GetResponseBuilder(new NullOperationDescriptor()));

            // Registered here, so this processor runs before any post-request processor added
            // later through AddPostRequestHandler.
            _postRequestProcessors.Add(new SuppressBodyWhenNotModifiedPostRequestProcessor());
        }

        public void Prepare()
        {
            try
            {
                // The flag is set before validation, so a Prepare that fails still leaves the
                // dispatcher prepared: it cannot be retried and no further services or processors
                // can be added.
                if (!_prepared.TrySet())
                {
                    throw new InvalidOperationException("Prepare can only be called once!");
                }

                // Errors are gathered across all tables so that one AggregateException reports
                // every faulty descriptor at once instead of only the first.
                var exceptions = new List<Exception>();
                foreach (var dispatchTable in _dispatchTables.Values)
                {
                    foreach (var kvp in dispatchTable.KeyValuePairs)
                    {
                        var descriptor = (Tuple<IOperationDescriptor, object>) kvp.Value;
                        // Each descriptor checks its parameter types against the converter's
                        // SupportsType predicate and returns its errors rather than throwing them.
                        exceptions.AddRange(descriptor.Item1.Validate(_typeConverter.SupportsType));
                    }

                    try
                    {
                        // Passing false forbids equivalent templates within a table, so two
                        // operations with the same HTTP method and equivalent templates surface
                        // here as an exception.
                        dispatchTable.MakeReadOnly(false);
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add(ex);
                    }
                }

                if (exceptions.Any())
                {
                    throw new AggregateException("ServiceDescriptor(s) have errors!", exceptions);
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown with the original stack, so the caller still sees the
                // failure.
                Log.GlobalLogging.ErrorCaughtException(_log, ex, "RequestDispatcher.Prepare");
                throw;
            }

            Logging.RequestDispatcherPrepared(_log);
        }

        public void AddWcfServices(BasicWcfServiceInfo services)
        {
            if (_prepared.IsSet)
            {
                var exception = new InvalidOperationException("Cannot add service after Dispatcher is Prepared!");
                Log.GlobalLogging.ErrorCaughtException(_log, exception, "RequestDispatcher.AddWcfServices");
                throw exception;
            }

            // Each flattened entry is registered with its Name as the URI prefix.
            foreach (var wcfServiceInfo in services.Flatten())
            {
                AddService(wcfServiceInfo.Name, wcfServiceInfo.ServiceContract, wcfServiceInfo.Instance);
            }
        }

        public void AddService(string? prefix, Type svcContract, object instance)
        {
            try
            {
                if (_prepared.IsSet)
                {
                    throw new InvalidOperationException("Cannot add service after Dispatcher is Prepared!");
                }

                // Only contract types carrying ServiceContractAttribute are accepted.
                if (svcContract.TryGet<System.ServiceModel.ServiceContractAttribute>() == null)
                {
                    throw new NotSupportedException($"AddService is invoked for type {svcContract} which does not have a ServiceContract attribute set!");
                }

                foreach (var methodInfo in svcContract.GetMethods())
                {
                    // Methods for which the factory returns null are skipped, so only methods it
                    // recognizes as operations are registered.
                    var operationDescriptor = _operationDescriptorFactory.GetOperationDescriptor(methodInfo);
                    if (operationDescriptor == null)
                    {
                        continue;
                    }

                    // A table for this HTTP method is created on first use, relative to the base
                    // URI.
                    var dispatcherTable = _dispatchTables.GetOrAdd(operationDescriptor.HttpMethod, _ => new UriTemplateTable(_baseUri));
                    // No duplicate check happens here; equivalent templates are only rejected when
                    // Prepare makes the tables read-only.
                    var kvp = new KeyValuePair<UriTemplate, object>(operationDescriptor.UriTemplate.WithPrefix(prefix), new Tuple<IOperationDescriptor, object>(operationDescriptor, instance));
                    dispatcherTable.KeyValuePairs.Add(kvp);
                    Log.GlobalLogging.Detailed(_log, "Registered: '{0} {1}'", operationDescriptor.HttpMethod, kvp.Key);
                }

                Logging.RequestDispatcherWcfServiceAdded(_log, prefix, svcContract);
            }
            catch (Exception ex)
            {
                Log.GlobalLogging.ErrorCaughtException(_log, ex, $"RequestDispatcher.AddService(prefix:{prefix})");
                throw;
            }
        }

        public void AddRequestReceivedHandler(IRequestProcessor processor)
        {
            try
            {
                // The null check sits inside the try so that this failure is logged like the
                // others.
                if (processor == null) throw new ArgumentNullException(nameof(processor));
                if (_prepared.IsSet) throw new InvalidOperationException("Cannot add request processor after Dispatcher is Prepared!");

                _receivedRequestProcessors.Add(processor);
            }
            catch (Exception ex)
            {
                Log.GlobalLogging.ErrorCaughtException(_log, ex, "RequestDispatcher.AddRequestReceivedHandler");
                throw;
            }

            // Reached only on success, since every failure path rethrows.
            Log.GlobalLogging.Detailed(_log, "Added '{0}' as Request Processor", processor.GetType().FullName);
        }

        public void AddPreRequestHandler(IRequestProcessor processor)
        {
            try
            {
                if (processor == null) throw new ArgumentNullException(nameof(processor));
                if (_prepared.IsSet) throw new InvalidOperationException("Cannot add request processor after Dispatcher is Prepared!");

                _preRequestProcessors.Add(processor);
            }
            catch (Exception ex)
            {
                Log.GlobalLogging.ErrorCaughtException(_log, ex, "RequestDispatcher.AddPreRequestHandler");
                throw;
            }

            Log.GlobalLogging.Detailed(_log, "Added '{0}' as PreRequest Processor", processor.GetType().FullName);
        }

        public void AddPostRequestHandler(IRequestProcessor processor)
        {
            try
            {
                if (processor == null) throw new ArgumentNullException(nameof(processor));
                if (_prepared.IsSet) throw new InvalidOperationException("Cannot add request processor after Dispatcher is Prepared!");

                _postRequestProcessors.Add(processor);
            }
            catch (Exception ex)
            {
                Log.GlobalLogging.ErrorCaughtException(_log, ex, "RequestDispatcher.AddPostRequestHandler");
                throw;
            }

            Log.GlobalLogging.Detailed(_log, "Added '{0}' as PostRequest Processor", processor.GetType().FullName);
        }

        /// <summary>
        /// Exceptions raised inside the try never reach the caller. They become an error response,
        /// and this includes a request that arrives before Prepare.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Each request gets its own child log context, named by method and absolute URL.
            var requestLogContext = Logging.CreateChild(_requestsLogContext, $"{request.Method} {request.RequestUri.AbsoluteUri}");
            // This call sits outside the try, so a failure while logging the request propagates
            // instead of producing an error response.
            await LogRequestData(request, requestLogContext);
            // This stays null until the operation is known; the catch block uses it to choose
            // between the operation's builder and the generic error builder.
            IResponseBuilder? responseBuilder = null;

            try
            {
                if (!_prepared.IsSet)
                {
                    var exception = new InvalidOperationException("Cannot process requests before Dispatcher is Prepared!");
                    Log.GlobalLogging.Functional(requestLogContext, exception.Message);
                    throw exception;
                }

                var match = SelectOperation(request, requestLogContext);
                var (uriTemplateMatch, operationDescriptor, svcObject) = match;
                // The placeholder response is replaced by the built response further down, so
                // changes made to it by received or pre-request processors do not carry over.
                var context = new DispatcherOperationContext
                {
                    OperationDescriptor = operationDescriptor,
                    IncomingRequest = request,
                    OutgoingResponse = new HttpResponseMessage
                    {
                        RequestMessage = request,
                    }
                };

                Log.GlobalLogging.Detailed(requestLogContext, "Apply Request Processors");
                await HandleProcessors(context, _receivedRequestProcessors, requestLogContext);

                // Parameters come from the template match. When the operation has a body, the
                // formatter then fills the body parameter into the same array.
                var parameters = context.OperationDescriptor.GetParameters(uriTemplateMatch, _typeConverter);

                if (context.OperationDescriptor.HasRequestBody)
                {
                    await _messageFormatter.DeserializeAsync(request, context.OperationDescriptor, parameters);
                }

                Log.GlobalLogging.Detailed(requestLogContext, "Apply PreRequest Processors");
                await HandleProcessors(context, _preRequestProcessors, requestLogContext);

                // The builder is obtained before invocation, so exceptions thrown by the operation
                // are rendered by that operation's builder rather than the generic one.
                responseBuilder = _responseBuilderFactory.GetResponseBuilder(context.OperationDescriptor);
                Log.GlobalLogging.Detailed(requestLogContext, "Getting the response");
                var response = await context.OperationDescriptor.InvokeAsync(svcObject, parameters, cancellationToken);

                Log.GlobalLogging.Verbose(requestLogContext, "Building the response");
                context.OutgoingResponse = await responseBuilder.BuildResponseAsync(response, request);

                Log.GlobalLogging.Verbose(requestLogContext, "Copy the headers from HttpRequestContext.Current to context.OutgoingResponse");
                // Headers that the operation set on the ambient request context are moved onto the
                // outgoing response before the post-request processors see it.
                TryCopyHeaders(HttpRequestContext.Current.ResponseHeaders, context);

                Log.GlobalLogging.Verbose(requestLogContext, "Apply PostRequest Processors");
                await HandleProcessors(context, _postRequestProcessors, requestLogContext);
                await LogResponseData(context.OutgoingResponse, requestLogContext);
                Log.GlobalLogging.Detailed(requestLogContext, "Request finished with status code '{0}'", context.OutgoingResponse.StatusCode);
                return context.OutgoingResponse;
            }
            catch (Exception ex)
            {
                // Reflection-based invocation wraps the operation's exception in a
                // TargetInvocationException. One level is unwrapped so that the error response
                // reflects the real failure.
                if (ex is TargetInvocationException)
                {
                    ex = ex.InnerException!;
                }

                Log.GlobalLogging.Functional(_log, "Caught exception while handling request! ({0})", ex.GetDescriptiveMessage());
                return await (responseBuilder ?? _errorResponseBuilder.Value).BuildErrorResponseAsync(ex, request);
            }
        }

        /// <summary>
        /// Content headers go to the content's header collection and all others to the response
        /// headers. A header name already present on the response wins over the source value.
        /// Copied names are removed from the source. When a single header fails, for example a
        /// content header on a response with null Content, the failure is swallowed and that header
        /// stays in the source.
        /// </summary>
        private static void TryCopyHeaders(NameValueCollection source, IDispatcherOperationContext context)
        {
            // AllKeys returns an array copy, so removing entries from the source during this loop
            // is allowed.
            foreach (string? name in source.AllKeys)
            {
                try
                {
                    HttpHeaders outgoingHeaders = HttpHeaderNames.IsContentHeader(name) ? (HttpHeaders)context.OutgoingResponse.Content.Headers : context.OutgoingResponse.Headers;
                    if (outgoingHeaders.Contains(name)) continue;
                    outgoingHeaders.TryAddWithoutValidation(name!, source.GetValues(name)!);
                    source.Remove(name);
                }
                catch
                {
                }
            }
        }

        private (UriTemplateMatch UriTemplateMatch, IOperationDescriptor operationDescriptor, object svcObject) SelectOperation(HttpRequestMessage request, ILogContext requestLogContext)
        {
            // An HTTP method with no registered operations fails here. The resulting
            // KeyNotFoundException becomes an error response in SendAsync.
            var uriTemplateTable = _dispatchTables.TryGet(request.Method).GetValueOrDefault() ?? throw new KeyNotFoundException($"No operation for the '{request.Method} {request.RequestUri}' was found!");
            var uriTemplateMatch = uriTemplateTable.MatchSingle(request.RequestUri);

            // On a miss, the lookup is retried once with the trailing slash toggled. For example,
            // "/api/items/" retries as "/api/items" and "/api/items" retries as "/api/items/".
            // UriBuilder keeps the query string.
            if (uriTemplateMatch == null)
            {
                var uriBuilder = new UriBuilder(request.RequestUri);
                if (request.RequestUri.AbsolutePath.EndsWith("/"))
                {
                    uriBuilder.Path = uriBuilder.Path.TrimEnd('/');
                }
                else
                {
                    uriBuilder.Path += "/";
                }

                uriTemplateMatch = uriTemplateTable.MatchSingle(uriBuilder.Uri);
                if (uriTemplateMatch == null)
                {
                    var exception = new KeyNotFoundException($"No operation for the '{request.Method} {request.RequestUri}' was found!");
                    Log.GlobalLogging.Detailed(requestLogContext, exception.Message);
                    throw exception;
                }
            }

            // Data holds the Tuple that AddService stored as the entry's value.
            var tuple = (Tuple<IOperationDescriptor, object>)uriTemplateMatch.Data;
            Log.GlobalLogging.Detailed(requestLogContext, "Matched with '{0}'.", uriTemplateMatch.Template);

            return (uriTemplateMatch, tuple.Item1, tuple.Item2);
        }

        /// <summary>
        /// Processors are awaited one after another in registration order. An exception stops the
        /// chain and propagates into SendAsync's error handling.
        /// </summary>
        private async Task HandleProcessors(IDispatcherOperationContext operation, IEnumerable<IRequestProcessor> processors, ILogContext requestLogContext)
        {
            foreach (var processor in processors)
            {
                await processor.ProcessAsync(operation);
                Log.GlobalLogging.Verbose(requestLogContext, "Applied '{0}' processor", processor.GetType().FullName);
            }
        }

        private static async Task LogRequestData(HttpRequestMessage request, ILogContext log)
        {
            // Headers and body are only read and formatted when verbose logging is enabled for
            // this context.
            if (Log.GlobalLogging.IsEnabled(log, Log.GlobalLogging.Verbose))
            {
                Log.GlobalLogging.Verbose(log, "Headers: '{0}'", HeadersToString(request.Headers, request.Content?.Headers));
                await LogContentData(request.Content, log);
            }
        }

        private static async Task LogResponseData(HttpResponseMessage response, ILogContext log)
        {
            if (Log.GlobalLogging.IsEnabled(log, Log.GlobalLogging.Verbose))
            {
                Log.GlobalLogging.Verbose(log, "Headers: '{0}'", HeadersToString(response.Headers, response.Content?.Headers));
                await LogContentData(response.Content, log);
            }
        }

        private static async Task LogContentData(HttpContent? content, ILogContext log)
        {
            if (content == null) return;

            Log.GlobalLogging.Verbose(log, "Content: '{0}'", await content.ReadAsStringAsync());
        }

        /// <summary>
        /// Null collections are skipped, which lets a missing content header collection be passed
        /// straight through. For example, Accept with values a and b plus Content-Type text/plain
        /// gives "Accept: a, b; Content-Type: text/plain".
        /// </summary>
        private static string? HeadersToString(params IEnumerable<KeyValuePair<string, IEnumerable<string>>>?[] headersCollection)
        {
            var headers = from h in headersCollection
                          where h != null
                          from kv in h
                          select kv;

            return string.Join("; ", from h in headers
                                     select $"{h.Key}: {string.Join(", ", h.Value ?? Enumerable.Empty<string>())}");
        }

        /// <summary>
        /// This descriptor is only used to obtain the generic error response builder. It has no
        /// template, no body, no parameters and no validation errors.
        /// </summary>
        private class NullOperationDescriptor : IOperationDescriptor
        {
            public HttpMethod HttpMethod { get; }
            public UriTemplate UriTemplate { get; }
            public MethodInfo MethodInfo { get; }
            public bool HasRequestBody => false;
            public bool HasResponseBody => false;

            public bool WrappedRequest => false;
            public bool WrappedResponse => false;

            public bool IsAsync => false;
            public bool SupportsCancellation => false;
            public Type ReturnType { get; } = typeof(object);

            public MediaType? RequestFormat { get; }
            public MediaType? ResponseFormat { get; }
            public IReadOnlyList<ParameterInfo> TemplateParameters { get; } = new List<ParameterInfo>();
            public IReadOnlyList<ParameterInfo> UnreferencedParameters { get; } = new List<ParameterInfo>();

            public IEnumerable<Exception> Validate(Func<Type, bool> supportedParameterType)
            {
                return Enumerable.Empty<Exception>();
            }

            public object[] GetParameters(UriTemplateMatch match, ITypeConverter converter)
            {
                return new object[0];
            }
        }

        /// <summary>
        /// A 304 Not Modified response must not carry a body, so any content is disposed and
        /// removed.
        /// </summary>
        private class SuppressBodyWhenNotModifiedPostRequestProcessor : IRequestProcessor
        {
            public Task ProcessAsync(IDispatcherOperationContext operationContext)
            {
                if (operationContext.OutgoingResponse.StatusCode == System.Net.HttpStatusCode.NotModified && operationContext.OutgoingResponse.Content != null)
                {
                    operationContext.OutgoingResponse.Content.Dispose();
                    operationContext.OutgoingResponse.Content = null;
                }

                return Task.CompletedTask;
            }
        }
    }

    static class Utils
    {
        /// <summary>
        /// A null or whitespace prefix leaves the template unchanged. Otherwise slashes at the join
        /// are normalized, so prefix "api/" with template "/items/{id}" gives "api/items/{id}".
        /// </summary>
        internal static UriTemplate WithPrefix(this UriTemplate @this, string? prefix)
        {
            if (string.IsNullOrWhiteSpace(prefix)) return @this;
            return new UriTemplate(prefix!.TrimEnd('/') + "/" + @this.ToString().TrimStart('/'));
        }
    }
}

/*
 * Sends GET, PUT, POST, DELETE and HEAD calls over HttpClient and turns every outcome into an
 * HttpResponse value. Outcomes include transport failures, HTTP error codes and bodies that cannot
 * be deserialized. Each verb method parses the URL, builds a WebApiRequest and enters
 * PerformRequestAsync with attempt count zero. That method checks the retry limit and network
 * access, then sends through PerformHttpCallAsync, which runs the request behaviors in order with
 * this class first. Response behaviors registered per status code may then return a result, retry
 * or stop. Remaining responses are mapped by status class, and the body is read as bare or wrapped
 * JSON, XML, text, bytes or stream. Failures raise RequestFailed only when the request options ask
 * for it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MiroNor.Common.Exceptions;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Net.Http.Behaviors;
using MiroNor.Common.Net.Http.Exceptions;
using MiroNor.Common.Net.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using System.Xml.Linq;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Net.Http
{
    public abstract class WebApiClientBase : IWebApiClient, IWebApiRequestBehavior
    {
        /// <summary>
        /// Client-wide media type, used whenever a request's options leave RequestFormat or
        /// ResponseFormat null.
        /// </summary>
        private readonly MediaType _mediaType;
        /// <summary>
        /// Client-wide body style, used when options.BodyStyle is null; it decides between the bare
        /// and wrapped read paths in ReadAsAsync.
        /// </summary>
        private readonly WebMessageBodyStyle _bodyStyle;
        /// <summary>
        /// Ordered request behaviors; index zero is this instance, so the built-in header and query
        /// setup runs before any added behavior and those can override it.
        /// </summary>
        private readonly List<IWebApiRequestBehavior> _requestBehaviors;
        /// <summary>
        /// Built-in behaviors per status code, set only in the constructor; they are consulted only
        /// when a custom list exists for the same code, and run after it.
        /// </summary>
        private readonly IDictionary<HttpStatusCode, IEnumerable<IWebApiResponseBehavior>> _defaultHttpStatusCodeBehaviors = new Dictionary<HttpStatusCode, IEnumerable<IWebApiResponseBehavior>>();
        /// <summary>
        /// Caller-registered behaviors per status code; a code with no entry skips behavior
        /// handling entirely.
        /// </summary>
        private readonly IDictionary<HttpStatusCode, IList<IWebApiResponseBehavior>> _httpStatusCodeBehaviors = new Dictionary<HttpStatusCode, IList<IWebApiResponseBehavior>>();

        /// <summary>
        /// Receives the exception of a failed call, but only for requests whose options set
        /// RaiseFailedEvent to true.
        /// </summary>
        public event Action<Exception> RequestFailed;

        /// <summary>
        /// Defaults to JSON with wrapped bodies; the only built-in status behavior is the 404 one
        /// registered here.
        /// </summary>
        protected WebApiClientBase(WebMessageFormat msgFormat = WebMessageFormat.Json, WebMessageBodyStyle bodyStyle = WebMessageBodyStyle.Wrapped)
        {
            _mediaType = msgFormat.AsMediaType();
            _bodyStyle = bodyStyle;
            _requestBehaviors = new List<IWebApiRequestBehavior>
            {
                this
            };

            // A 404 only reaches this behavior if a custom 404 behavior was also added and none of
            // those returned, retried or broke.
            _defaultHttpStatusCodeBehaviors[HttpStatusCode.NotFound] = new[]
            {
                NotFoundResponseBehavior.Default
            };
        }

        /// <summary>
        /// Without options the request is built with null options; the read path later uses
        /// request.Options, so WebApiRequest decides what that becomes.
        /// </summary>
        public async Task<HttpResponse<TResponse>> GetAsync<TResponse>(string requestUrl, RequestOptions options = null)
        {
            // Invalid or empty URLs never reach the network; the parse error is returned as a 400
            // response instead of thrown.
            if (!TryParseUrl(requestUrl, out var requestUri, out var parseError))
            {
                OnError(parseError, options);
                return HttpResponse<TResponse>.From(parseError, HttpStatusCode.BadRequest);
            }

            var request = new WebApiRequest(HttpMethod.Get, requestUri, options: options);
            return await PerformRequestAsync<TResponse>(request);
        }

        /// <summary>
        /// Reads the body as object, which takes the bare path and yields raw text, bytes for
        /// octet-stream, or a parsed JToken/XElement.
        /// </summary>
        public async Task<HttpResponse> PutAsync(string requestUrl, object data, RequestOptions options = null)
        {
            return await PutAsync<object>(requestUrl, data, options);
        }

        public async Task<HttpResponse<TResponse>> PutAsync<TResponse>(string requestUrl, object data, RequestOptions options = null)
        {
            if (!TryParseUrl(requestUrl, out var requestUri, out var parseError))
            {
                OnError(parseError, options);
                return HttpResponse<TResponse>.From(parseError, HttpStatusCode.BadRequest);
            }

            var request = new WebApiRequest(HttpMethod.Put, requestUri, data, options);
            return await PerformRequestAsync<TResponse>(request);
        }

        public async Task<HttpResponse> PostAsync(string requestUrl, object data, RequestOptions options = null)
        {
            return await PostAsync<object>(requestUrl, data, options);
        }

        public async Task<HttpResponse<TResponse>> PostAsync<TResponse>(string requestUrl, object data, RequestOptions options = null)
        {
            if (!TryParseUrl(requestUrl, out var requestUri, out var parseError))
            {
                OnError(parseError, options);
                return HttpResponse<TResponse>.From(parseError, HttpStatusCode.BadRequest);
            }

            var request = new WebApiRequest(HttpMethod.Post, requestUri, data, options);
            return await PerformRequestAsync<TResponse>(request);
        }

        /// <summary>
        /// Like the non-generic PUT and POST, the result type is object, so any body is read on the
        /// bare path.
        /// </summary>
        public async Task<HttpResponse> DeleteAsync(string requestUrl, RequestOptions options = null)
        {
            if (!TryParseUrl(requestUrl, out var requestUri, out var parseError))
            {
                OnError(parseError, options);
                return HttpResponse<object>.From(parseError, HttpStatusCode.BadRequest);
            }

            var request = new WebApiRequest(HttpMethod.Delete, requestUri, options: options);
            return await PerformRequestAsync<object>(request);
        }

        #region IWebApiClient Members

        /// <summary>
        /// Entry for callers that build their own WebApiRequest; the verb methods above do the same
        /// after URL parsing.
        /// </summary>
        public async Task<HttpResponse> PerformRequestAsync(WebApiRequest request)
        {
            return await PerformRequestAsync<object>(request);
        }
        #endregion IWebApiClient Members

        /// <summary>
        /// Behaviors for one status code are kept in a list and run in the order added, before any
        /// built-in behavior for that code.
        /// </summary>
        public void AddResponseBehavior(HttpStatusCode statusCode, IWebApiResponseBehavior behavior)
        {
            _httpStatusCodeBehaviors.GetOrAdd(statusCode, c => new List<IWebApiResponseBehavior>()).Add(behavior);
        }

        /// <summary>
        /// Returns false when no list exists for the code; otherwise removes the first instance
        /// equal to the behavior.
        /// </summary>
        public bool RemoveResponseBehavior(HttpStatusCode statusCode, IWebApiResponseBehavior behavior)
        {
            if (!_httpStatusCodeBehaviors.TryGetValue(statusCode, out var behaviors))
            {
                return false;
            }

            var removed = behaviors.Remove(behavior);

            // Dropping the empty list matters because PerformRequestAsync runs behavior handling
            // whenever the key exists, even with no behaviors in it.
            if (!behaviors.Any())
            {
                _httpStatusCodeBehaviors.Remove(statusCode);
            }

            return removed;
        }

        /// <summary>
        /// Added behaviors run after the built-in step, so they see the Accept header and query
        /// string it already set.
        /// </summary>
        public void AddRequestBehavior(IWebApiRequestBehavior behavior)
        {
            _requestBehaviors.Add(behavior);
        }

        /// <summary>
        /// A WebApiRequestBehaviorReference removes by type instead of by instance: every behavior
        /// whose exact runtime type equals ReferencedType goes, and derived types are not matched.
        /// </summary>
        public bool RemoveRequestBehavior(IWebApiRequestBehavior behavior)
        {
            if (behavior is WebApiRequestBehaviorReference behaviorReference)
            {
                return _requestBehaviors.RemoveAll(b => b.GetType() == behaviorReference.ReferencedType) > 0;
            }

            return _requestBehaviors.Remove(behavior);
        }

        /// <summary>
        /// Public calls always start at attempt zero; the retry count only grows through the
        /// private overload's recursion.
        /// </summary>
        public Task<HttpResponse<TResponse>> PerformRequestAsync<TResponse>(WebApiRequest request)
        {
            return PerformRequestAsync<TResponse>(request, 0);
        }

        /// <summary>
        /// Runs behaviors one at a time, awaiting each, so later ones see the changes earlier ones
        /// made to the context.
        /// </summary>
        protected virtual async Task ApplyRequestBehaviors(WebApiRequestContext context, IEnumerable<IWebApiRequestBehavior> behaviors)
        {
            foreach (var behavior in behaviors)
            {
                await behavior.Apply(context);
            }
        }

        /// <summary>
        /// Called once per request; a null result makes PerformHttpCallAsync fall back to a new
        /// HttpClient.
        /// </summary>
        protected abstract HttpClient CreateHttpClient();

        /// <summary>
        /// Classifies an exception as a connectivity problem and, if so, gives a
        /// ConnectionException whose reason is NoDataConnection or ServerIsNotReachable. Wrapper
        /// exceptions are unwrapped to their base exception and checked again.
        /// </summary>
        protected virtual bool IsCommunicationException(Exception exception, out ConnectionException connectionException)
        {
            switch (exception)
            {
                case ConnectionException ce:
                    connectionException = ce;
                    return true;
                // WebException statuses other than the four below are not treated as connectivity
                // failures here.
                case WebException webException:
                    if (webException.Status == WebExceptionStatus.ConnectFailure || webException.Status == WebExceptionStatus.NameResolutionFailure)
                    {//  Cannot connect to the remote server or invalid URI.
                        connectionException = NewNoDataConnectionException(webException.Status.ToString(), webException);
                        return true;
                    }
                    // TLS trust and channel failures are reported as server-not-reachable, not as
                    // a missing data connection.
                    if (webException.Status == WebExceptionStatus.TrustFailure || webException.Status == WebExceptionStatus.SecureChannelFailure)
                    {  //  Cannot connect because of security error.
                        connectionException = NewServerIsNotReachableException(webException.Status.ToString(), webException);
                        return true;
                    }
                    break;

                case SocketException socketException:
                    if (IsNetworkIssue(socketException.SocketErrorCode))
                    {
                        connectionException = NewNoDataConnectionException(socketException.SocketErrorCode.ToString(), socketException);
                        return true;
                    }
                    if (IsServerConnectionIssue(socketException.SocketErrorCode))
                    {
                        connectionException = NewServerIsNotReachableException(socketException.SocketErrorCode.ToString(), socketException);
                        return true;
                    }
                    break;

                // An AuthenticationException, raised when the TLS handshake fails, is reported as
                // a data-connection problem labelled SecureChannelFailure.
                case AuthenticationException authenticationException:
                    connectionException = NewNoDataConnectionException(WebExceptionStatus.SecureChannelFailure.ToString(), authenticationException);
                    return true;

                // For example, an HttpRequestException wrapping a SocketException with
                // HostNotFound recurses to the socket case and yields ServerIsNotReachable; a
                // wrapper with no inner exception falls through to false.
                case AggregateException _:
                case HttpRequestException _:
                    if (exception.GetBaseException() != exception)
                    {
                        return IsCommunicationException(exception.GetBaseException(), out connectionException);
                    }
                    break;
            }

            connectionException = null;
            return false;
        }

        /// <summary>
        /// Maps a thrown exception to a response with a status code. Connectivity failures come
        /// first, then known exception types, and anything else ends as 500.
        /// </summary>
        private HttpResponse<TResponse> HttpResponseFromException<TResponse>(Exception ex)
        {
            if (IsCommunicationException(ex, out var connectionException))
            {
                return HttpResponse<TResponse>.From(connectionException, connectionException.StatusCode);
            }

            switch (ex)
            {
                case WebApiException we:
                    return HttpResponse<TResponse>.From(we, we.StatusCode);

                // HttpClient reports its timeout as TaskCanceledException, so cancellation is
                // surfaced as 408 with a timeout message.
                case TaskCanceledException _:
                    return HttpResponse<TResponse>.From(new Exception(Strings.WebApiClient_ConnectionTimeout), HttpStatusCode.RequestTimeout);

                // Uses the server's status code when the WebException carries an HTTP response,
                // otherwise 500.
                case WebException webException:
                    return HttpResponse<TResponse>.From(webException, (webException.Response as HttpWebResponse)?.StatusCode ?? HttpStatusCode.InternalServerError);

                // Reaches here only when the wrapped base exception was not a connectivity
                // failure; the base is mapped again, so a wrapped timeout still gives 408.
                case HttpRequestException requestException when requestException.GetBaseException() != requestException:
                    return HttpResponseFromException<TResponse>(requestException.GetBaseException());
            }

            return HttpResponse<TResponse>.From(ex, HttpStatusCode.InternalServerError);
        }

        /// <summary>
        /// Always true here; a subclass can override it to fail fast with a no-data-connection
        /// response before any HTTP client is created.
        /// </summary>
        protected virtual bool HasNetworkAccess()
        {
            return true;
        }

        /// <summary>
        /// The reason text is formatted into a resource template; the same pair of factories backs
        /// all connectivity classifications in this class.
        /// </summary>
        protected ConnectionException NewServerIsNotReachableException(string reason, Exception innerException = null)
        {
            return new ConnectionException(string.Format(Strings.Error_ServerCanNotBeReached_Template, reason), ConnectionExceptionReason.ServerIsNotReachable, innerException);
        }

        protected ConnectionException NewNoDataConnectionException(string reason, Exception innerException = null)
        {
            return new ConnectionException(string.Format(Strings.Error_DataConnection_Template, reason), ConnectionExceptionReason.NoDataConnection, innerException);
        }

        /// <summary>
        /// Core pipeline; attemptsNo counts retries triggered by response behaviors. The order is:
        /// limit check, network check, HTTP call, status behaviors, then mapping by status class.
        /// </summary>
        private async Task<HttpResponse<TResponse>> PerformRequestAsync<TResponse>(WebApiRequest request, int attemptsNo)
        {
            // Attempts are counted from zero, so with MaxRetries 2 the calls at 0, 1 and 2 run and
            // the one at 3 returns this error instead.
            if (request.Options.MaxRetries < attemptsNo)
            {
                return HttpResponse<TResponse>.From(new Exception($"Max retry attempts number for \"{request.RequestUri}\" was acquired."), HttpStatusCode.InternalServerError);
            }

            if (!HasNetworkAccess())
            {
                var errorResponse = HttpResponseFromException<TResponse>(NewNoDataConnectionException($"No network access."));
                OnError(errorResponse.Exception, request.Options);
                return errorResponse;
            }

            HttpResponseMessage response;
            try
            {
                // Any exception from request behaviors, client creation or the send itself is
                // caught below and turned into a response, not rethrown.
                response = await PerformHttpCallAsync(request);
            }
            catch (Exception ex)
            {
                HttpResponse<TResponse> exceptionResponse = HttpResponseFromException<TResponse>(ex);
                OnError(exceptionResponse.Exception, request.Options);
                return exceptionResponse; 
            }

            // Behavior handling only happens when the status code has a custom list; built-in
            // behaviors for the same code are appended after the custom ones.
            if (_httpStatusCodeBehaviors.TryGetValue(response.StatusCode, out IList<IWebApiResponseBehavior> behaviors))
            {
                _defaultHttpStatusCodeBehaviors.TryGetValue(response.StatusCode, out IEnumerable<IWebApiResponseBehavior> defaultBehaviors);

                foreach (var behavior in behaviors.Concat(defaultBehaviors ?? Enumerable.Empty<IWebApiResponseBehavior>()))
                {
                    if (behavior != null)
                    {
                        // A behavior can end the call with its own response, ask for a retry,
                        // break out of the loop, or do none of these and let the next one run.
                        var behaviorResponse = await behavior.Apply<TResponse>(request, response);

                        if (behaviorResponse.Result is HttpResponse<TResponse> httpResponse)
                        {
                            return httpResponse;
                        }

                        // Retry re-enters with the same request object, so changes made by request
                        // behaviors, such as added query arguments, are applied again to the
                        // already rewritten URI.
                        if (behaviorResponse == WebApiBehaviorResponse.Retry)
                        {
                            return await PerformRequestAsync<TResponse>(request, ++attemptsNo);
                        }

                        // Break skips the remaining behaviors, including built-in ones, and lets
                        // the normal status mapping below handle the response.
                        if (behaviorResponse == WebApiBehaviorResponse.Break)
                        {
                            break;
                        }
                    }
                }
            }

            if (response.IsSuccessStatusCode)
            {
                try
                {
                    // A 204 carries no body, so the result is default(T) without reading; for
                    // example, int gives 0 and a class gives null.
                    TResponse result = response.StatusCode == HttpStatusCode.NoContent ? default : await ReadAsAsync<TResponse>(response.Content, request.Options);

                    return HttpResponse<TResponse>.From(result, response.StatusCode, response.RequestMessage.Headers, response.Headers, response.Content?.Headers);
                }
                catch
                {
                    // Any read or conversion failure becomes this error, while the response keeps
                    // its success status code and headers.
                    var exceptionMessage = string.Format(Strings.WebApiClient_ResponseCanNotBeSerializedAs, typeof(TResponse));
                    var exception = new Exception(exceptionMessage);
                    OnError(exception, request.Options);
                    return HttpResponse<TResponse>.From(exception, response.StatusCode, response.RequestMessage.Headers, response.Headers, response.Content?.Headers);
                }
            }

            // A 3xx reaches this point only when the handler did not follow it; it is returned
            // with a default result and no exception.
            var statusCode = (int)response.StatusCode;
            if (statusCode >= 300 && statusCode < 400)
            {
                TResponse result = default;
                return HttpResponse<TResponse>.From(result, response.StatusCode, response.RequestMessage.Headers, response.Headers, response.Content?.Headers);
            }

            try
            {
                // A 503 is treated as a connectivity issue, and its body is not read for error
                // details.
                if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    var exception = NewServerIsNotReachableException(response.ReasonPhrase);
                    OnError(exception, request.Options);
                    return HttpResponse<TResponse>.From(exception, response.StatusCode, response.RequestMessage.Headers, response.Headers, response.Content?.Headers);
                }

                // Any failure here, including an unreadable body or a null ErrorResponse, falls to
                // the catch below and yields a WebApiException built from the reason phrase.
                var errorResponse = await ReadAsAsync<ErrorResponse>(response.Content, request.Options);
                // Prefers Description and falls back to Message; for example, an empty Description
                // with Message "Denied" gives "Denied".
                var description = string.IsNullOrWhiteSpace(errorResponse.Description) ? errorResponse.Message : errorResponse.Description;
                // A 401 becomes UnauthorizedAccessException. Other codes carry the server's
                // Message as a separate display text, falling back to the description when it is
                // blank.
                Exception ex = response.StatusCode == HttpStatusCode.Unauthorized
                    ? (Exception) new UnauthorizedAccessException(description)
                    : new ExceptionWithDisplayMessage(description, errorResponse.Message);
                OnError(ex, request.Options);
                return HttpResponse<TResponse>.From(ex, response.StatusCode, response.RequestMessage.Headers, response.Headers, response.Content?.Headers);
            }
            catch
            {
                var exception = new WebApiException(response.ReasonPhrase, response.StatusCode);
                OnError(exception, request.Options);
                return HttpResponse<TResponse>.From(exception, response.StatusCode, response.RequestMessage.Headers, response.Headers, response.Content?.Headers);
            }
        }

        /// <summary>
        /// Built-in request step, registered first in the constructor. It sets the Accept header,
        /// Connection: close, the option headers and extra query arguments on the per-request
        /// client and URI.
        /// </summary>
        async Task IWebApiRequestBehavior.Apply(WebApiRequestContext context)
        {
            // Cleared first so Accept values do not pile up when CreateHttpClient hands back a
            // client used before.
            context.Client.DefaultRequestHeaders.Accept.Clear();

            // Unspecified sends no Accept header at all, while null falls back to the client-wide
            // media type.
            if (context.Request.Options.ResponseFormat != MediaType.Unspecified)
            {
                context.Client.DefaultRequestHeaders.Accept.Add(GetMediaType(context.Request.Options.ResponseFormat ?? _mediaType));
            }
            // Asks the server to close the connection after this response rather than keep it
            // alive.
            context.Client.DefaultRequestHeaders.ConnectionClose = true;

            // Adding request headers
            if (context.Request.Options.Headers != null)
            {
                foreach (var header in context.Request.Options.Headers)
                {
                    // Headers go on DefaultRequestHeaders, so they apply to every call made with
                    // this client instance, not just this message.
                    context.Client.DefaultRequestHeaders.Add(header.Key, header.Value);
                }
            }

            // Adding additional query string arguments
            if (context.Request.Options.HasAdditionalQueryArguments)
            {
                // Appends extra arguments to any existing query, escaping keys and values and
                // repeating a key once for each of its values.
                var nvc = context.Request.Options.AdditionalQueryArguments;
                var uriBuilder = new UriBuilder(context.Request.RequestUri);

                // UriBuilder.Query returns the leading '?', and assigning a query adds one back,
                // so trimming avoids a doubled "??".
                var query = uriBuilder.Query.TrimStart('?');
                var separator = string.IsNullOrWhiteSpace(query) ? "" : "&";

                foreach (var key in nvc.AllKeys)
                {
                    foreach (var value in nvc.GetValues(key))
                    {
                        // For example, an existing query "a=1" with b having values 2 and 3
                        // becomes "a=1&b=2&b=3"; an empty query starts without a leading '&'.
                        query = query + separator + Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value);
                        separator = "&";
                    }
                }
                uriBuilder.Query = query;
                // Writes the rewritten URI back to the request, so the send below and any later
                // behaviors use it.
                context.Request.RequestUri = uriBuilder.Uri;
            }

        }

        /// <summary>
        /// Creates the client and context, runs every request behavior and dispatches on the HTTP
        /// method. The context is disposed when the call finishes.
        /// </summary>
        private async Task<HttpResponseMessage> PerformHttpCallAsync(WebApiRequest request)
        {
            using (var context = new WebApiRequestContext(CreateHttpClient() ?? new HttpClient(), request))
            {
                // Behaviors must finish before sending, because the send reads the URI and client
                // headers they may have changed.
                await ApplyRequestBehaviors(context, _requestBehaviors);

                if (context.Request.HttpMethod == HttpMethod.Get)
                {
                    return await context.Client.GetAsync(context.Request.RequestUri);
                }

                if (context.Request.HttpMethod == HttpMethod.Post)
                {
                    // GetHttpContent gives null for null data, so a POST or PUT without data is
                    // sent with no body.
                    return await context.Client.PostAsync(context.Request.RequestUri, GetHttpContent(context.Request.Content, context.Request.Options));
                }

                if (context.Request.HttpMethod == HttpMethod.Put)
                {
                    return await context.Client.PutAsync(context.Request.RequestUri, GetHttpContent(context.Request.Content, context.Request.Options));
                }

                if (context.Request.HttpMethod == HttpMethod.Delete)
                {
                    return await context.Client.DeleteAsync(context.Request.RequestUri);
                }

                // HEAD has no helper on HttpClient, so an explicit message is sent; its response
                // normally has no body.
                if (context.Request.HttpMethod == HttpMethod.Head)
                {
                    return await context.Client.SendAsync(new HttpRequestMessage(HttpMethod.Head, context.Request.RequestUri));
                }

                // Any other method is rejected here; PerformRequestAsync catches this and reports
                // it as a 500 response.
                throw new Exception($"HTTP method '{request.HttpMethod}' is not supported.");
            }
        }

        /// <summary>
        /// Picks the format and body style from the options, falling back to the client defaults,
        /// and chooses the bare or wrapped reader.
        /// </summary>
        private async Task<T> ReadAsAsync<T>(HttpContent httpContent, RequestOptions options)
        {
            var responseFormat = options.ResponseFormat ?? _mediaType;
            var bodyStyle = options.BodyStyle ?? _bodyStyle;

            // Raw target types such as string, bytes, stream, JToken, XElement and object always
            // use the bare reader, even with a wrapped body style.
            return (bodyStyle == WebMessageBodyStyle.Bare || bodyStyle == WebMessageBodyStyle.WrappedRequest ||
                    typeof(T) == typeof(XElement) || typeof(T) == typeof(JToken) || typeof(T) == typeof(string) || typeof(T) == typeof(byte[])||
                    typeof(T) == typeof(Stream) || typeof(T) == typeof(object))

                ? await ReadBareResponseAsync<T>(httpContent, responseFormat)
                : await ReadWrappedResponseAsync<T>(httpContent, responseFormat);
        }

        /// <summary>
        /// Reads the body directly as the requested raw type. Otherwise it parses by format and
        /// converts the text as a last resort.
        /// </summary>
        private async Task<T> ReadBareResponseAsync<T>(HttpContent httpContent, MediaType messageFormat)
        {
            if (typeof(T) == typeof(string))
            {
                var text = await httpContent.ReadAsStringAsync();
                // Only a JSON body that starts with a quote is decoded, so "\"abc\"" becomes abc,
                // while a JSON object returned as string stays as raw text.
                if (httpContent.Headers.ContentType?.MediaType?.AsMediaType() == MediaType.ApplicationJson && text.StartsWith("\""))
                    text = JsonConvert.DeserializeObject<string>(text); // a JSON string (an operation returning string)
                return (T)(object)text;
            }

            if (typeof(T) == typeof(Stream))
            {
                return (T)(object)await httpContent.ReadAsStreamAsync();
            }

            // With object as the target and octet-stream as the format, the caller gets the raw
            // bytes instead of text.
            if (typeof(T) == typeof(byte[]) || (typeof(T) == typeof(object) && messageFormat == MediaType.ApplicationOctetStream))
            {
                return (T)(object)await httpContent.ReadAsByteArrayAsync();
            }

            var responseText = await httpContent.ReadAsStringAsync();

            // For an Unspecified or octet-stream format, parsing is tried only when the target
            // type asks for JToken or XElement.
            switch (messageFormat)
            {
                case MediaType.ApplicationJson:
                case MediaType.Unspecified when typeof(T) == typeof(JToken):                    
                case MediaType.ApplicationOctetStream when typeof(T) == typeof(JToken):
                    // A parse failure is swallowed and the code falls through to the object or
                    // Convert.ChangeType steps below.
                    try { return (T)(object)JToken.Parse(responseText);} catch { }
                    break;

                case MediaType.ApplicationXml:
                case MediaType.Unspecified when typeof(T) == typeof(XElement):                    
                case MediaType.ApplicationOctetStream when typeof(T) == typeof(XElement):
                    // If parsing as an element fails, the whole text is tried as a document and
                    // its root is taken; both failures fall through.
                    try { return (T)(object)XElement.Parse(responseText); } catch { }
                    try { return (T)(object)XDocument.Parse(responseText).Root; } catch { }
                    break;
            }

            // An object target that was not parsed above gets the raw text.
            if (typeof(T) == typeof(object))
            {
                return (T) (object) responseText;
            }

            // Converts text to simple types, for example "42" to int 42. Text that cannot be
            // converted, or a target such as JToken, throws, and the caller reports that as a
            // serialization error.
            return (T) Convert.ChangeType(responseText, typeof(T));
        }

        /// <summary>
        /// Deserializes the body into T by media type. Unspecified is resolved from the response's
        /// Content-Type, and unknown values default to JSON.
        /// </summary>
        private async Task<T> ReadWrappedResponseAsync<T>(HttpContent httpContent, MediaType mediaType)
        {
            switch (mediaType)
            {
                case MediaType.ApplicationXml:
                    return await ReadAsXml<T>(httpContent);
                case MediaType.ApplicationJson:
                    return await ReadAsJson<T>(httpContent);
                case MediaType.ApplicationOctetStream:
                    throw new NotSupportedException("ReadWrappedResponse shouldn't be invoked for octet-stream responses");
                case MediaType.Unspecified:
                    // Relies on the response having a Content-Type header; types other than JSON
                    // and XML go to the trial reader.
                    switch (httpContent.Headers.ContentType.MediaType.AsMediaType())
                    {
                        case MediaType.ApplicationJson: return await ReadAsJson<T>(httpContent);
                        case MediaType.ApplicationXml: return await ReadAsXml<T>(httpContent);
                        default: return await ReadAsUnspecifiedMediaType<T>(httpContent);
                    }

                // Any media type not listed above is read as JSON.
                default: return await ReadAsJson<T>(httpContent);
            }
        }

        /// <summary>
        /// Reads the whole body into memory and deserializes it with DataContractSerializer, which
        /// expects the data-contract XML shape of T.
        /// </summary>
        private async Task<T> ReadAsXml<T>(HttpContent httpContent)
        {
            using (var memoryStream = new MemoryStream(await httpContent.ReadAsByteArrayAsync()))
            {
                // An empty body yields default(T) instead of a serializer error.
                if (memoryStream.Length == 0)
                {
                    return default;
                }

                // Malformed XML or a shape that does not match T throws, and the exception passes
                // to the caller.
                return (T)new DataContractSerializer(typeof(T)).ReadObject(memoryStream);
            }
        }

        /// <summary>
        /// An empty body yields default(T); otherwise Json.NET deserializes, and only the
        /// value-type cast case below is swallowed.
        /// </summary>
        private async Task<T> ReadAsJson<T>(HttpContent httpContent)
        {
            var json = await httpContent.ReadAsStringAsync();

            if (json.Length == 0)
            {
                return default(T);  //  No need to deserialize empty content.
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonSerializationException jse) when (jse.InnerException is InvalidCastException && typeof(T).IsValueType)
            {
                return default(T);  //  For value types, deserialization may "fail" with InvalidCastException inner exception, when "result" is an empty array (i.e. [] rather than {})
            }
        }

        /// <summary>
        /// Tries JSON, then XML. The first reader that does not throw supplies the result.
        /// </summary>
        private async Task<T> ReadAsUnspecifiedMediaType<T>(HttpContent httpContent)
        {
            Func<Task<T>>[] conversions = {
                () => ReadAsJson<T>(httpContent),
                () => ReadAsXml<T>(httpContent),
            };

            var result = default(T);    
            foreach (Func<Task<T>> conversion in conversions)
            {
                try
                {
                    result = await conversion.Invoke();
                }
                catch (Exception)
                {
                    continue;
                }

                break;
            }

            // A result equal to default(T) counts as failure, so an empty body, null, or a value
            // such as 0 for int all raise NotSupportedException.
            if (EqualityComparer<T>.Default.Equals(result, default))
            {
                var msg = string.Join(", ", Enum.GetValues(typeof(MediaType)).Cast<MediaType>().Select(mt => mt.ToString()));
                throw new NotSupportedException($"Cannot read HTTP content as any of these formats: {msg}.");        
            }

            return result;
        }

        /// <summary>
        /// Turns request data into a body: null stays null, and ready HttpContent is sent
        /// unchanged.
        /// </summary>
        private HttpContent GetHttpContent(object data, RequestOptions options)
        {
            if (data == null)
            {
                return null;
            }

            HttpContent httpContent;
            if (data is HttpContent)
            {
                httpContent = (HttpContent)data;
            }
            else
            {
                // Other objects are serialized with the request format from the options, or the
                // client default when that is null.
                httpContent = data.ToHttpContent(options?.RequestFormat ?? _mediaType);
            }

            return httpContent;
        }

        private static MediaTypeWithQualityHeaderValue GetMediaType(MediaType mediaType)
        {
            return new MediaTypeWithQualityHeaderValue(mediaType.AsMediaTypeString());
        }

        /// <summary>
        /// Accepts only absolute URLs; new Uri throws for relative ones such as "/api/items", which
        /// then yield the invalid-URL error.
        /// </summary>
        private bool TryParseUrl(string requestUrl, out Uri requestUri, out Exception error)
        {
            error = null;
            requestUri = null;

            if (string.IsNullOrWhiteSpace(requestUrl))
            {
                error = new ArgumentNullException(Strings.WebApiClient_RequestUrlIsEmpty);
                return false;
            }

            try
            {
                // The parse exception is kept as the inner exception, and the message includes the
                // offending URL.
                requestUri = new Uri(requestUrl);
            }
            catch (Exception ex)
            {
                error = new Exception(Strings.WebApiClient_RequestUrlIsInvalid + " (" + requestUrl + ")", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The event fires only when options are non-null and RaiseFailedEvent is true; without
        /// subscribers nothing happens.
        /// </summary>
        private void OnError(Exception exception, RequestOptions options)
        {
            if (options?.RaiseFailedEvent == true)
            {
                RequestFailed?.Invoke(exception);
            }
        }

        /// <summary>
        /// These socket errors count as a local network or data-connection problem, so they map to
        /// NoDataConnection.
        /// </summary>
        private bool IsNetworkIssue(SocketError socketError)
        {
            return socketError == SocketError.NetworkDown ||
                   socketError == SocketError.NetworkUnreachable ||
                   socketError == SocketError.ConnectionRefused ||
                   socketError == SocketError.TimedOut ||
                   socketError == SocketError.SystemNotReady ||
                   socketError == SocketError.ConnectionAborted;
        }

        /// <summary>
        /// These socket errors count as problems reaching the particular host, so they map to
        /// ServerIsNotReachable.
        /// </summary>
        private bool IsServerConnectionIssue(SocketError socketError)
        {
            return socketError == SocketError.HostNotFound ||
                   socketError == SocketError.AccessDenied ||
                   socketError == SocketError.AddressNotAvailable ||
                   socketError == SocketError.HostUnreachable ||
                   socketError == SocketError.HostDown ||
                   socketError == SocketError.NoData ||
                   socketError == SocketError.NotConnected ||
                   socketError == SocketError.NoRecovery ||
                   socketError == SocketError.OperationAborted;
        }

        /// <summary>
        /// One shared instance, reachable only through Default because the constructor is private.
        /// </summary>
        private class NotFoundResponseBehavior : IWebApiResponseBehavior
        {
            public static readonly NotFoundResponseBehavior Default = new NotFoundResponseBehavior();

            private NotFoundResponseBehavior() { }

            /// <summary>
            /// Ignores the body and builds a not-found result that keeps the response headers; if
            /// its Result is an HttpResponse&lt;T&gt;, PerformRequestAsync returns it as is.
            /// </summary>
            public async Task<IWebApiBehaviorResponse> Apply<T>(WebApiRequest request, HttpResponseMessage response)
            {
                return WebApiBehaviorResponse.New<T>(
                    new Exception(Strings.WebApiClient_DataNotFound), 
                    HttpStatusCode.NotFound, 
                    response.RequestMessage.Headers,
                    response.Headers,
                    response.Content?.Headers);
            }
        }

        /// <summary>
        /// Carries a technical message plus a separate display message exposed only through
        /// IHasDisplayMessage.
        /// </summary>
        private class ExceptionWithDisplayMessage : Exception, IHasDisplayMessage
        {
            private readonly string _displayMessage;

            public ExceptionWithDisplayMessage(string message, string displayMessage)
                : base(message)
            {
                // A blank display message falls back to the main message, so the display text is
                // never blank when the message has text.
                _displayMessage = string.IsNullOrWhiteSpace(displayMessage) ? message : displayMessage;
            }

            string IHasDisplayMessage.Message => _displayMessage;
        }
    }
}

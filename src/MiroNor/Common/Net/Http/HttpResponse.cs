/*
 * Wraps the outcome of an HTTP call. The non-generic base carries a success flag, the status code,
 * three optional header sets and an exception, and the generic subclass adds typed content.
 * Generic instances come only from the two From factories. The argument type picks the
 * constructor: content means success and an exception means failure, while the status code is
 * stored unchanged either way.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Net;
using System.Net.Http.Headers;
using System;
using MiroNor.Common.Annotations;


namespace MiroNor.Common.Net.Http
{
    public class HttpResponse<TContent> : HttpResponse
    {
        /// <summary>
        /// On failed responses this holds the type's default value, so check IsSucceed before
        /// relying on it.
        /// </summary>
        public TContent Content => _content;

        public static HttpResponse<TContent> From(
            TContent content,
            HttpStatusCode statusCode,
            HttpRequestHeaders requestHeaders   = null,
            HttpResponseHeaders responseHeaders = null,
            HttpContentHeaders  contentHeaders  = null
        )
            => new HttpResponse<TContent>(statusCode, requestHeaders, responseHeaders, contentHeaders, content);

        public static HttpResponse<TContent> From(
            Exception ex,
            HttpStatusCode statusCode,
            HttpRequestHeaders requestHeaders   = null,
            HttpResponseHeaders responseHeaders = null,
            HttpContentHeaders  contentHeaders  = null
        )
            => new HttpResponse<TContent>(statusCode, requestHeaders, responseHeaders, contentHeaders, ex);

        #region private

        private HttpResponse(
            HttpStatusCode       statusCode,
            HttpRequestHeaders   requestHeaders,
            HttpResponseHeaders  responseHeaders,
            HttpContentHeaders   contentHeaders,
            TContent             content)
        {
            // Success comes from which factory was used, not from the status code, so a 404 built
            // with content still reports IsSucceed true.
            IsSucceed       = true;
            StatusCode      = statusCode;
            RequestHeaders  = requestHeaders;
            ResponseHeaders = responseHeaders;
            ContentHeaders  = contentHeaders;
            _content        = content;
        }

        private HttpResponse(
            HttpStatusCode       statusCode,
            HttpRequestHeaders   requestHeaders,
            HttpResponseHeaders  responseHeaders,
            HttpContentHeaders   contentHeaders,
            Exception            ex)
        {
            // A failed response keeps its status code and headers but has default content, for
            // example null for reference types and 0 for int.
            IsSucceed       = false;
            StatusCode      = statusCode;
            RequestHeaders  = requestHeaders;
            ResponseHeaders = responseHeaders;
            ContentHeaders  = contentHeaders;
            _content        = default(TContent);
            Exception       = ex;
        }

        #endregion

        #region private fields

        private readonly TContent _content;

        #endregion
    }

    /// <summary>
    /// Every property is settable, so code that receives a response can change IsSucceed or
    /// Exception after construction. A plain new instance starts with IsSucceed false and status
    /// code 0.
    /// </summary>
    public class HttpResponse
    {
        public bool                IsSucceed       { get; set; }
        public HttpStatusCode      StatusCode      { get; set; }
        [CanBeNull] public HttpRequestHeaders  RequestHeaders  { get; set; }
        [CanBeNull] public HttpResponseHeaders ResponseHeaders { get; set; }
        [CanBeNull] public HttpContentHeaders  ContentHeaders  { get; set; }
        public Exception           Exception       { get; set; }
    }
}

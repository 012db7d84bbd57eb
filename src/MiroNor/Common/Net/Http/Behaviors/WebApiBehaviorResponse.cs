/*
 * Builds IWebApiBehaviorResponse values for response behaviors. It either wraps a content or
 * exception HttpResponse, or hands out one of three shared signal instances.
 */
using System.Net;
using System.Net.Http.Headers;

namespace MiroNor.Common.Net.Http.Behaviors
{
    public static class WebApiBehaviorResponse
    {
        public static IWebApiBehaviorResponse New<TContent>(TContent content, HttpStatusCode statusCode, HttpRequestHeaders requestHeaders = null, HttpResponseHeaders responseHeaders = null, HttpContentHeaders contentHeaders = null)
        {
            return new Response(HttpResponse<TContent>.From(content, statusCode, requestHeaders, responseHeaders, contentHeaders));
        }

        /// <summary>
        /// TContent only fixes the generic response type here; the exception becomes the response
        /// instead of content.
        /// </summary>
        public static IWebApiBehaviorResponse New<TContent>(System.Exception exception, HttpStatusCode statusCode, HttpRequestHeaders requestHeaders = null, HttpResponseHeaders responseHeaders = null, HttpContentHeaders contentHeaders = null)
        {
            return new Response(HttpResponse<TContent>.From(exception, statusCode, requestHeaders, responseHeaders, contentHeaders));
        }

        /// <summary>
        /// Retry, Continue and Break all have a null Result and are told apart only by reference
        /// identity, so callers must compare against these exact fields.
        /// </summary>
        public static IWebApiBehaviorResponse Retry = new Response();

        public static IWebApiBehaviorResponse Continue = new Response();

        public static IWebApiBehaviorResponse Break = new Response();

        private class Response : IWebApiBehaviorResponse
        {
            public Response()
            {
                Result = null;
            }

            public Response(HttpResponse result)
            {
                Result = result;
            }

            public HttpResponse Result { get; }
        }
    }
}

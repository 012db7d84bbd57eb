/*
 * Holds HTTP header name constants grouped into content, request and response headers, plus a
 * check that tells whether a name is a content header.
 */
using System;

namespace MiroNor.Common.Net.Http
{
    public static class HttpHeaderNames
    {
        /// <summary>
        /// A case-insensitive prefix test, so "content-length" or any custom "Content-X" name
        /// counts as a content header; null gives false.
        /// </summary>
        internal static bool IsContentHeader(string headerKey)
        {
            return headerKey?.StartsWith(Content.Prefix, StringComparison.InvariantCultureIgnoreCase) == true;
        }

        /// <summary>
        /// In System.Net.Http these headers belong on HttpContent.Headers rather than on the
        /// request or response headers, and IsContentHeader helps sort names between the two.
        /// </summary>
        public static class Content
        {
            internal const string Prefix = "Content-";
            public const string Type = "Content-Type";
            public const string Length = "Content-Length";
            public const string Disposition = "Content-Disposition";
        }

        /// <summary>
        /// Connection is defined here and again in Response with the same value, so either
        /// reference works.
        /// </summary>
        public static class Request
        {
            public const string Accept = "Accept";
            public const string AcceptEncoding = "Accept-Encoding";
            public const string AcceptLanguage = "Accept-Language";
            public const string Authorization = "Authorization";
            public const string Connection = "Connection";
            public const string Cookie = "Cookie";
            public const string From = "From";
            public const string Host = "Host";
            public const string IfMatch = "If-Match";
            public const string IfNoneMatch = "If-None-Match";
            public const string ProxyAuthorization = "Proxy-Authorization";
            public const string UserAgent = "User-Agent";
            public const string XForwardedFor = "X-Forwarded-For";
            public const string XForwardedHost = "X-Forwarded-Host";
            public const string XForwardedPort = "X-Forwarded-Port";
        }

        public static class Response
        {
            public const string Age = "Age";
            public const string Allow = "Allow";
            public const string CacheControl = "Cache-Control";
            public const string Connection = "Connection";
            public const string ETag = "ETag";
            public const string Expires = "Expires";
            public const string LastModified = "Last-Modified";
            public const string Location = "Location";
            public const string Pragma = "Pragma";
            public const string ProxyAuthenticate = "Proxy-Authenticate";
            public const string Refresh = "Refresh";
            public const string RetryAfter = "Retry-After";
            public const string Server = "Server";
            public const string SetCookie = "Set-Cookie";
            /// <summary>
            /// A non-standard, X-prefixed header; only its name string is defined here.
            /// </summary>
            public const string XNbReason = "X-Nb-Reason";
        }
    }
}

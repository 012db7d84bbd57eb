/*
 * Per-request data available to service code: caller identity, connection details, the matched
 * URI, and request and response headers. The status code and reason phrase are settable.
 * DefaultResponseBuilder reads the status through HttpRequestContext.Current and treats 0 as
 * unset.
 */
namespace MiroNor.Common.Net.Http
{
    using System;
    using System.Collections.Specialized;
    using System.Net;
    using System.Security.Principal;

    using MiroNor.Common.Annotations;

    using UriTemplateMatch = System.UriTemplateMatch;

    public interface IHttpRequestContext
    {
        [CanBeNull]
        IIdentity User { get; }

        [CanBeNull]
        IHttpConnectionInfo Connection { get; }

        [NotNull]
        UriTemplateMatch RequestUri { get; }

        [NotNull]
        NameValueCollection RequestHeaders { get; }

        [NotNull]
        NameValueCollection ResponseHeaders { get; }

        HttpStatusCode ResponseStatusCode { get; set; }

        string ResponseReasonPhrase { get; set; }
    }
}

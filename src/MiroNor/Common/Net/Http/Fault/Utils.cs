/*
 * Maps failures to HTTP status codes through two extension methods. One switches over
 * WebExceptionStatus; the other matches an exception by type, hands a WebException off to the
 * first, and lets WebApiException and HttpException report the status code they already carry.
 */
namespace MiroNor.Common.Net.Http.Fault
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Net;
    using MiroNor.Common.Exceptions;

    /// <summary>
    ///     Contains static utility methods that deal with fault information.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Cast from an integer because HttpStatusCode has no named member for this value; returned
        /// for RequestCanceled.
        /// </summary>
        private const HttpStatusCode ClientClosedRequest = (HttpStatusCode)499;

        /// <summary>
        /// Likewise cast from an integer; returned for ConnectionClosed.
        /// </summary>
        private const HttpStatusCode ConnectionClosedWithoutResponse = (HttpStatusCode)444;

        /// <summary>
        ///     Gets the <see cref="HttpStatusCode" /> associated with a <see cref="WebExceptionStatus" />.
        /// </summary>
        /// <param name="status">The <see cref="WebExceptionStatus" /> to retrieve the associated <see cref="HttpStatusCode" />.</param>
        /// <returns>The associated <see cref="HttpStatusCode" />.</returns>
        public static HttpStatusCode GetStatusCode(this WebExceptionStatus status)
        {
            // Several statuses collapse to one code: the seven name-resolution, connect, send,
            // receive, pipeline and keep-alive failures all give 503, and the four protocol, trust
            // and channel failures give 412.
            switch (status)
            {
                case WebExceptionStatus.Success:
                    return HttpStatusCode.OK;
                case WebExceptionStatus.Pending:
                    return HttpStatusCode.Created;
                case WebExceptionStatus.NameResolutionFailure:
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.ReceiveFailure:
                case WebExceptionStatus.SendFailure:
                case WebExceptionStatus.PipelineFailure:
                case WebExceptionStatus.KeepAliveFailure:
                case WebExceptionStatus.ProxyNameResolutionFailure:
                    return HttpStatusCode.ServiceUnavailable;
                case WebExceptionStatus.RequestCanceled:
                    return ClientClosedRequest;
                case WebExceptionStatus.ConnectionClosed:
                    return ConnectionClosedWithoutResponse;
                case WebExceptionStatus.ProtocolError:
                case WebExceptionStatus.TrustFailure:
                case WebExceptionStatus.SecureChannelFailure:
                case WebExceptionStatus.ServerProtocolViolation:
                    return HttpStatusCode.PreconditionFailed;
                case WebExceptionStatus.Timeout:
                    return HttpStatusCode.RequestTimeout;
                case WebExceptionStatus.UnknownError:
                    return HttpStatusCode.InternalServerError;
                case WebExceptionStatus.MessageLengthLimitExceeded:
                    return HttpStatusCode.RequestEntityTooLarge;
                case WebExceptionStatus.CacheEntryNotFound:
                    return HttpStatusCode.NotFound;
                case WebExceptionStatus.RequestProhibitedByCachePolicy:
                case WebExceptionStatus.RequestProhibitedByProxy:
                    return HttpStatusCode.ExpectationFailed;
                // An unlisted value, such as an integer cast to the enum, reaches this branch and
                // throws rather than falling back to a code.
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }

        /// <summary>
        ///     Gets the <see cref="HttpStatusCode" /> associated with an <see cref="System.Exception" />.
        /// </summary>
        /// <param name="error">The <see cref="System.Exception" /> to retrieve the associated <see cref="HttpStatusCode" />.</param>
        /// <returns>The associated <see cref="HttpStatusCode" />.</returns>
        public static HttpStatusCode GetStatusCode(this Exception error)
        {
            // Cases are tried top to bottom and the first type match wins, so derived types follow
            // their base: ArgumentNullException and ArgumentOutOfRangeException give 400 via
            // ArgumentException, and ObjectDisposedException gives 500 via
            // InvalidOperationException.
            switch (error)
            {
                case KeyNotFoundException _:
                    return HttpStatusCode.NotFound;
                case ArgumentException _:
                    return HttpStatusCode.BadRequest;
                // Delegates to the status switch, so a WebException with an unlisted status throws
                // instead of reaching the 500 default.
                case WebException we:
                    return we.Status.GetStatusCode();
                case InvalidOperationException _:
                    return HttpStatusCode.InternalServerError;
                case UnauthorizedAccessException _:
                    return HttpStatusCode.Unauthorized;
                // Status codes already held by the exception are passed through unchanged.
                case WebApiException wae:
                    return wae.StatusCode;
                case HttpException he:
                    return he.StatusCode;
                // Also taken for a null error, since type patterns never match null.
                default:
                    return HttpStatusCode.InternalServerError;
            }
        }

        /// <summary>
        ///     Throws an <see cref="HttpException" />.
        /// </summary>
        /// <param name="this">The caller which can describe the error.</param>
        /// <returns>The <see cref="HttpException" />.</returns>
        public static HttpException AsException(this IFaultInfo @this)
        {
            throw new HttpException("ERROR...");
        }
    }
}

/*
 * Turns a connection failure reason into a WebApiException carrying a matching HTTP status code.
 * It keeps the reason for callers and offers one fixed localized text as its display message,
 * whatever the reason.
 */
using System;
using System.Net;

using MiroNor.Common.Exceptions;
using MiroNor.Common.Interfaces;

namespace MiroNor.Common.Net.Http.Exceptions
{
    public sealed class ConnectionException : WebApiException, IHasDisplayMessage
    {
        #region Constants

        private const HttpStatusCode NoDataConnectionHttpStatusCode = (HttpStatusCode)420;

        #endregion

        public ConnectionException(string message, ConnectionExceptionReason reason) :
            base(message, GetHttpStatusCodeFromConnectionExceptionReason(reason))
        {
            Reason = reason;
        }

        public ConnectionException(string message, ConnectionExceptionReason reason, Exception innerException) :
            base(message, GetHttpStatusCodeFromConnectionExceptionReason(reason), innerException)
        {
            Reason = reason;
        }

        public ConnectionExceptionReason Reason { get; }

        /// <summary>
        /// Implemented explicitly, so Message read through the exception type stays the
        /// constructor's text; only code going through IHasDisplayMessage gets this resource
        /// string.
        /// </summary>
        string IHasDisplayMessage.Message => Resources.Strings.Error_CannotConnectToServerCheckInternetConnection;

        #region Private Methods

        /// <summary>
        /// Runs inside the base-constructor call, so a reason outside the three handled values
        /// throws ArgumentException before the exception exists; None maps to
        /// default(HttpStatusCode), which is 0.
        /// </summary>
        private static HttpStatusCode GetHttpStatusCodeFromConnectionExceptionReason(ConnectionExceptionReason reason)
        {
            switch (reason)
            {
                case ConnectionExceptionReason.NoDataConnection:
                    return NoDataConnectionHttpStatusCode;
                case ConnectionExceptionReason.ServerIsNotReachable:
                    return HttpStatusCode.ServiceUnavailable;
                case ConnectionExceptionReason.None:
                    return default(HttpStatusCode);
                default:
                    throw new ArgumentException(string.Format(Resources.Strings.Error_UnknownConnectionExceptionReason_Template, reason));
            }
        }

        #endregion
    }
}

/*
 * Android WebApiClient that gives the XamarinWebApiClient base a factory producing
 * AndroidHttpClient instances and adapts two platform concerns. Java networking exceptions (socket
 * timeouts, socket errors, unknown hosts, SSL handshake failures) are turned into
 * ConnectionException values, and any other exception goes to the base mapping. Connect and read
 * timeout behaviors are written straight onto the native handler when there is one. Every other
 * request behavior runs through its own Apply method, in sequence order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using Java.Net;
using Javax.Net.Ssl;
using MiroNor.Common.Net.Http.Behaviors;
using MiroNor.Common.Net.Http.Exceptions;

namespace MiroNor.Common.Net.Http
{
    public sealed class WebApiClient : XamarinWebApiClient
    {
        #region Constructors and Destructors

        /// <summary>
        /// The base receives the factory method itself rather than a client instance.
        /// </summary>
        public WebApiClient(WebMessageFormat messageFormat = default(WebMessageFormat)) : base(NewAndroidHttpClient, messageFormat)
        {
        }

        #endregion

        #region Methods

        private static HttpClient NewAndroidHttpClient()
        {
            return new AndroidHttpClient();
        }

        protected override bool IsCommunicationException(Exception exception, out ConnectionException connectionException)
        {
            switch (exception)
            {
                // The SocketError and WebExceptionStatus names are passed as text, so a socket
                // timeout produces a connection exception carrying "TimedOut".
                case SocketTimeoutException _:
                    connectionException = NewNoDataConnectionException(System.Net.Sockets.SocketError.TimedOut.ToString(), exception);
                    return true;
                case SocketException _ :
                    connectionException = NewNoDataConnectionException(System.Net.Sockets.SocketError.NetworkUnreachable.ToString(), exception);
                    return true;
                case UnknownHostException _ :
                    connectionException = NewNoDataConnectionException(System.Net.Sockets.SocketError.HostUnreachable.ToString(), exception);
                    return true;
                // These two cases go through NewServerIsNotReachableException instead of the
                // no-data variant used for the socket cases.
                case SSLHandshakeException _: // when SSL certificate is not valid.
                    // GetBaseException returns the innermost cause. If that is a
                    // CertPathValidatorException, the certificate chain failed validation and the
                    // case is reported as TrustFailure with that cause. Otherwise it is reported
                    // as SecureChannelFailure with the handshake exception.
                    var cpe = exception.GetBaseException() as Java.Security.Cert.CertPathValidatorException;
                    connectionException = cpe != null ? NewServerIsNotReachableException(WebExceptionStatus.TrustFailure.ToString(), cpe) : NewServerIsNotReachableException(WebExceptionStatus.SecureChannelFailure.ToString(), exception);
                    return true;

                default:
                    return base.IsCommunicationException(exception, out connectionException);
            }
        }

        protected override async Task ApplyRequestBehaviors(WebApiRequestContext context, IEnumerable<IWebApiRequestBehavior> behaviors)
        {
            // A direct cast, so an InvalidCastException is thrown if the context holds a client
            // that is not an AndroidHttpClient.
            var httpClient = (AndroidHttpClient)context.Client;

            foreach (var behavior in behaviors)
            {
                switch (behavior)
                {
                    case ConnectTimeoutRequestBehavior cb:
                        // The fallback handler has no separate connect timeout, so the
                        // whole-request HttpClient.Timeout is used instead. A later
                        // TimeoutRequestBehavior in the same sequence overwrites it: with a 10 s
                        // connect behavior followed by a 60 s timeout behavior, the fallback ends
                        // at 60 s.
                        if (httpClient.AndroidClientHandler != null)
                        {
                            httpClient.AndroidClientHandler.ConnectTimeout = cb.Timeout;
                        }
                        else
                        {
                            httpClient.Timeout = cb.Timeout;
                        }
                        break;

                    case TimeoutRequestBehavior tb:
                        if (httpClient.AndroidClientHandler != null)
                        {
                            httpClient.AndroidClientHandler.ReadTimeout = tb.Timeout;
                        }
                        else
                        {
                            httpClient.Timeout = tb.Timeout;
                        }
                        break;

                    default:
                        // Each behavior is awaited before the next starts, so effects apply in
                        // sequence order.
                        await behavior.Apply(context);
                        break;
                }
            }
        }
        #endregion
    }
}

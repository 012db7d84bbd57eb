/*
 * Connects a web socket client to the address described by a WebInvokeAttribute on a called
 * method. The call expression supplies both the attribute and the argument values. The UriTemplate
 * is joined to the base URL, its placeholders are filled from the arguments, and http or https is
 * switched to ws or wss before connecting.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Net.WebSocket;
using System.ServiceModel.Web;
using MiroNor.Common.Extensions;
using MiroNor.Common.Reflection;

namespace MiroNor.Common.Net
{
    public static class WebSocketClientExtensions
    {
        /// <summary>
        /// Builds the connection uri for the given call expression and connects the web socket to it.
        /// </summary>
        /// <param name="webSocket"></param>
        /// <param name="baseUrl">The base URI. The path should not have the trailing slash.</param>
        /// <param name="callExpression">The method to generate the url for</param>
        public static Task<ConnectionInfo> ConnectAsync([NotNull] this IWebSocketClient webSocket,
            [NotNull] string baseUrl, [NotNull] Expression<Func<Task>> callExpression)
        {
            return ConnectAsync(webSocket, baseUrl, callExpression.Body as MethodCallExpression);
        }
        
        public static Task<ConnectionInfo> ConnectAsync([NotNull] this IWebSocketClient webSocket,
            [NotNull] string baseUrl, [NotNull] MethodCallExpression callExpression)
        {
            var webInvokeAttribute = callExpression.Method.GetCustomAttribute<WebInvokeAttribute>();
            // A missing attribute is reported as a faulted task rather than a synchronous throw.
            if (webInvokeAttribute is null)
                return TaskEx.FromException<ConnectionInfo>(new ArgumentException("No WebInvokeAttribute was found on the operation!", nameof(callExpression)));
            
            var arguments = callExpression.GetArguments(throwOnMissingParameter: true);
            string relativeUri = webInvokeAttribute.UriTemplate;
            if (baseUrl != null)
            {
                relativeUri =
                    $"{baseUrl.AppendSlashIfNeeded()}{webInvokeAttribute.UriTemplate.Trim('/')}";
            }
            
            // Arguments not used by any placeholder are discarded.
            relativeUri.SubstituteTemplates(arguments, out string resolvedUri, out _);

            // The Uri constructor requires an absolute address, so a null baseUrl works only when
            // the UriTemplate itself is absolute.
            var reference = new Uri(resolvedUri);
            reference = SetWebSocketSchemeIfNeed(reference);
            // The connection uses CancellationToken.None, so it cannot be cancelled from here.
            return webSocket.ConnectAsync(reference, CancellationToken.None);
        }

        /// <summary>
        /// Converts the scheme from http/https to ws/wss.
        /// </summary>
        /// <exception cref="UriFormatException"></exception>
        private static Uri SetWebSocketSchemeIfNeed([NotNull] Uri uri)
        {
            Uri SetScheme(string scheme)
            {
                // UriBuilder keeps the host, port, path and query and replaces only the scheme.
                var builder = new UriBuilder(uri)
                {
                    Scheme = scheme
                };

                return builder.Uri;
            }
            
            if (String.Equals(uri.Scheme, "http", StringComparison.InvariantCultureIgnoreCase))
            {
                return SetScheme("ws");
            }

            if (String.Equals(uri.Scheme, "https", StringComparison.InvariantCultureIgnoreCase))
            {
                return SetScheme("wss");
            }
            
            // Any other scheme, including ws and wss, is passed through unchanged.
            return uri;
        }
    }
}

/*
 * Holds the settings a WebSocketClient reads and turns some of them into request headers.
 * SetHttpHeaders calls the handler once per header: Authorization only when a token function is
 * set, then the message format and the session id.
 */
using System;
using System.Net.Http;
using System.ServiceModel.Web;
using System.Threading.Tasks;

namespace MiroNor.Common.Net.WebSocket
{
    public class WebSocketClientOptions
    {
        /// <summary>
        /// Zero or negative values here are not used; WebSocketClient replaces them with its
        /// defaults.
        /// </summary>
        public int ReconnectAttempts { get; set; }

        public TimeSpan ConnectionTimeout { get; set; }

        public TimeSpan ReconnectInterval { get; set; }

        public WebMessageFormat MessageFormat { get; set; }

        /// <summary>
        /// The method that builds request tokens - must be async
        /// </summary>
        public Func<Task<string>> GetAccessTokenAsync { get; set; }

        public Guid SessionId { get; set; } = Guid.NewGuid();
    }
    
    public static class WebSocketClientOptionsExtensions
    {
        public static async Task SetHttpHeaders(this WebSocketClientOptions options, Action<string, string> handler)
        {
            if (options.GetAccessTokenAsync != null)
            {
                // A null token still produces the header, as a bare "Bearer ".
                var accessToken = (await options.GetAccessTokenAsync().ConfigureAwait(false)) ?? string.Empty;
                handler("Authorization", "Bearer " + accessToken);
            }
            
            handler("X-MessageFormat", options.MessageFormat.ToString());
            handler("X-SessionId", options.SessionId.ToString());            
        }
    }
}

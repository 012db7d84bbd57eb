using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace MiroNor.Common.Net.Http.Behaviors
{
    /// <summary>
    /// Copies headers from the current incoming request onto the client's default request headers.
    /// Names that System.Net.Http keeps on content headers are skipped, and so are names the client
    /// already holds. Because the targets are the client's defaults, forwarded headers stay on that
    /// client for later requests.
    /// </summary>
    public sealed class ForwardHeadersBehavior : IWebApiRequestBehavior
    {
        /// <summary>
        /// These names are content-level headers in System.Net.Http, so they cannot be placed on
        /// request headers.
        /// </summary>
        private static readonly List<string> InvalidHeaders = new List<string>
        {
            "Allow",
            "Content-Disposition",
            "Content-Encoding",
            "Content-Language",
            "Content-Length",
            "Content-Location",
            "Content-MD5",
            "Content-Range",
            "Content-Type",
            "Expires",
            "Last-Modified"
        };

        public Task Apply(WebApiRequestContext context)
        {
            var requestHeaders = HttpRequestContext.Current.RequestHeaders;
            HttpRequestHeaders proxyRequestHeaders = context.Client.DefaultRequestHeaders;

            foreach (string headerName in requestHeaders.Keys)
            {
                // The skip list is matched case-insensitively; a name already on the client is not
                // replaced.
                if (InvalidHeaders.Contains(headerName, System.StringComparer.OrdinalIgnoreCase) ||
                    proxyRequestHeaders.Contains(headerName))
                {
                    continue;
                }

                // Every value for the name is forwarded, not only the first.
                proxyRequestHeaders.TryAddWithoutValidation(headerName, requestHeaders.GetValues(headerName));
            }

            return Task.CompletedTask;
        }
    }
}

/*
 * Adds headers to the client's DefaultRequestHeaders each time Apply runs. It either runs a
 * caller's header-editing delegate directly or wraps a dictionary supplier into one that adds only
 * missing names.
 */
using System.Net.Http.Headers;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Net.Http.Behaviors
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public sealed class DefaultHeadersRequestBehavior : IWebApiRequestBehavior
    {
        private readonly Action<HttpRequestHeaders> _updateHeaders;

        public DefaultHeadersRequestBehavior(Func<IDictionary<string, object>> getHeaders)
            : this(headers => TryAddHeaders(headers, getHeaders))
        {
        }

        public DefaultHeadersRequestBehavior(Action<HttpRequestHeaders> updateHeaders)
        {
            _updateHeaders = updateHeaders;
        }

        public Task Apply(WebApiRequestContext context)
        {
            // Exceptions from the delegate are caught and dropped, so Apply always completes and
            // the request proceeds with whatever headers were added.
            try
            {
                _updateHeaders(context.Client.DefaultRequestHeaders);
                return TaskEx.Completed;
            }
            catch{}

            return TaskEx.Completed;
        }

        private static void TryAddHeaders(HttpHeaders requestHeaders, Func<IDictionary<string, object>> getHeaders)
        {
            IDictionary<string, object> headers = getHeaders();
            if ((headers == null) || (headers.Count == 0))
            {
                return;
            }

            foreach (KeyValuePair<string, object> header in headers)
            {
                // A name already present keeps its value and is not overwritten.
                if (requestHeaders.Contains(header.Key))
                {
                    continue;
                }

                // The value is stored as its ToString text without header validation.
                requestHeaders.TryAddWithoutValidation(header.Key, header.Value.ToString());
            }
        }
    }
}

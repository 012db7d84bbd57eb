/*
 * Fluent helpers that attach request behaviors to an IWebApiClient and return the same client for
 * chaining. Each one throws ArgumentNullException on a null client. The timeout helpers first pass
 * the behavior type's Reference marker to RemoveRequestBehavior, then add a fresh instance, so
 * setting a timeout twice does not stack behaviors. The header helpers only add, so each call
 * appends another behavior. Because DefaultHeadersRequestBehavior skips names already present, the
 * value from whichever behavior applies first is the one kept.
 */
using System.Net.Http.Headers;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net.Http.Behaviors
{
    using System;
    using System.Collections.Generic;

    public static class WebApiClientExtensions
    {
        public static IWebApiClient WithTimeout([NotNull] this IWebApiClient client, TimeSpan timeout)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            client.RemoveRequestBehavior(TimeoutRequestBehavior.Reference);
            client.AddRequestBehavior(new TimeoutRequestBehavior(timeout));
            return client;
        }

        public static IWebApiClient WithConnectTimeout([NotNull] this IWebApiClient client, TimeSpan connectTimeout)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            client.RemoveRequestBehavior(ConnectTimeoutRequestBehavior.Reference);
            client.AddRequestBehavior(new ConnectTimeoutRequestBehavior(connectTimeout));
            return client;
        }

        public static IWebApiClient WithDefaultHeaders([NotNull] this IWebApiClient client, [NotNull] IDictionary<string, object> headers)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            // The lambda captures the dictionary reference, so later changes to that dictionary
            // appear on the next Apply; a null dictionary adds nothing.
            client.AddRequestBehavior(new DefaultHeadersRequestBehavior(() => headers));
            return client;
        }

        public static IWebApiClient WithDefaultHeaders([NotNull] this IWebApiClient client, [NotNull] Func<IDictionary<string, object>> getHeaders)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            client.AddRequestBehavior(new DefaultHeadersRequestBehavior(getHeaders));
            return client;
        }

        public static IWebApiClient WithDefaultHeaders([NotNull] this IWebApiClient client, [NotNull] Action<HttpRequestHeaders> updateHeaders)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            client.AddRequestBehavior(new DefaultHeadersRequestBehavior(updateHeaders));
            return client;
        }

        public static IWebApiClient WithRequestHeaderForwarding([NotNull] this IWebApiClient client)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            // Each call adds another forwarding behavior; later copies find the names already
            // present and skip them.
            client.AddRequestBehavior(new ForwardHeadersBehavior());
            return client;
        }
    }
}

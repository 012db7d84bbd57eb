/*
 * Fluent extension methods that register timeout, connect-timeout or default-header request
 * processors on a web API client and return the same client for chaining. Only the client argument
 * is checked for null.
 */
namespace MiroNor.Common.Net.Http.Client.Behaviors
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http.Headers;
    using Annotations;

    public static class WebApiClientExtensions
    {
        public static IWebApiClient WithTimeout(
            [NotNull] this IWebApiClient client, TimeSpan timeout)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            // WebClient keys its request processors by type, so a second WithTimeout call on the
            // same client takes the place of the first.
            client.AddRequestProcessor(new TimeoutRequestBehavior(timeout));
            return client;
        }

        public static IWebApiClient WithConnectTimeout(
            [NotNull] this IWebApiClient client, TimeSpan connectTimeout)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            // The connect timeout travels as a request property. This is unlike WithTimeout, which
            // adjusts the request options.
            client.AddRequestProcessor(new ConnectTimeoutRequestBehavior(connectTimeout));
            return client;
        }

        public static IWebApiClient WithDefaultHeaders(
            [NotNull] this IWebApiClient client,
            [NotNull] IDictionary<string, object> headers)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            // The lambda returns the same dictionary object each time, so entries changed in it
            // later show up in requests sent afterwards.
            client.AddRequestProcessor(new DefaultHeadersRequestBehavior(() => headers));
            return client;
        }

        public static IWebApiClient WithDefaultHeaders(
            [NotNull] this IWebApiClient client,
            [NotNull] Func<IDictionary<string, object>> getHeaders)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            // All three header overloads register a DefaultHeadersRequestBehavior, so on a
            // type-keyed client they share one slot and the last call wins.
            client.AddRequestProcessor(new DefaultHeadersRequestBehavior(getHeaders));
            return client;
        }

        public static IWebApiClient WithDefaultHeaders(
            [NotNull] this IWebApiClient client, [NotNull] Action<HttpRequestHeaders> updateHeaders)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            client.AddRequestProcessor(new DefaultHeadersRequestBehavior(updateHeaders));
            return client;
        }
    }
}

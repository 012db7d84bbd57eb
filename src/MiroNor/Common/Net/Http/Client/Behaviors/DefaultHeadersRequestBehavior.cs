/*
 * Request processor that applies default headers to each outgoing request. It either calls a
 * caller-supplied action that edits the headers, or adds the entries of a dictionary obtained
 * fresh on each request. Any exception thrown while the headers are updated is swallowed, so a
 * failure here never stops the request from being sent.
 */
namespace MiroNor.Common.Net.Http.Client.Behaviors
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using MiroNor.Common.Extensions;

    public sealed class DefaultHeadersRequestBehavior : IRequestProcessor
    {
        private readonly Action<HttpRequestHeaders> _updateHeaders;

        /// <summary>
        /// The factory is called on every request, not once, so the headers it returns may differ
        /// from one request to the next.
        /// </summary>
        public DefaultHeadersRequestBehavior(Func<IDictionary<string, object>> getHeaders)
            : this(requestHeaders =>
                   TryAddHeaders(requestHeaders, getHeaders))
        {}

        public ProcessorOrder Order { get; } = ProcessorOrder.Normal;

        public DefaultHeadersRequestBehavior(Action<HttpRequestHeaders> updateHeaders)
        {
            _updateHeaders = updateHeaders;
        }

        private static void TryAddHeaders(
            HttpHeaders requestHeaders, Func<IDictionary<string, object>> getHeaders)
        {
            var headers = getHeaders();
            // A null or empty dictionary adds nothing.
            if (headers == null || headers.Count == 0)
                return;

            foreach (var header in headers)
            {
                // A header already on the request is left alone, so headers from the request
                // options, which are added before processors run, win over defaults. Values are
                // stored as their ToString text without validation.
                if (!requestHeaders.Contains(header.Key))
                {
                    requestHeaders.TryAddWithoutValidation(header.Key, header.Value.ToString());
                }
            }
        }

        public Task ProcessAsync(IClientOperationContext operationContext)
        {
            try
            {
                _updateHeaders(operationContext.OutgoingRequest.Headers);
            }
            catch
            {}

            return TaskEx.Completed;
        }
    }
}

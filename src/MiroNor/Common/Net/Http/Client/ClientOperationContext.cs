/*
 * Holds the state of one client call: its options, the outgoing request, the incoming response and
 * the operation descriptor, all freely settable and tagged with an identifier.
 */
using System;
using System.Net.Http;
using MiroNor.Common.Net.Http.Descriptors;

namespace MiroNor.Common.Net.Http.Client
{
    internal sealed class ClientOperationContext : IClientOperationContext
    {
        /// <summary>
        /// Generated once per instance, so each context gets its own value.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        #region Implementation of IClientOperationContext

        /// <inheritdoc />
        public RequestOptions RequestOptions { get; set; }

        /// <inheritdoc />
        public HttpRequestMessage OutgoingRequest { get; set; }

        /// <inheritdoc />
        public HttpResponseMessage IncomingResponse { get; set; }

        /// <inheritdoc />
        public IOperationDescriptor OperationDescriptor { get; set; }

        #endregion
    }
}

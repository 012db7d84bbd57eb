/*
 * State of one client-side call seen by processors: an id, its options, the outgoing request, the
 * response once received, and the operation descriptor when known.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Net.Http.Descriptors;

namespace MiroNor.Common.Net.Http.Client
{
    using System;
    using System.Net.Http;

    public interface IClientOperationContext
    {
        Guid Id { get; }

        [NotNull]
        RequestOptions RequestOptions { get; }

        [NotNull]
        HttpRequestMessage OutgoingRequest { get; }

        [CanBeNull]
        HttpResponseMessage IncomingResponse { get; }

        [CanBeNull]
        IOperationDescriptor OperationDescriptor { get; }
    }
}

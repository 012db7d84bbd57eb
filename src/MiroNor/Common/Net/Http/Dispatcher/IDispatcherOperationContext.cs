/*
 * State of one dispatched call on the service side: an id, the incoming request, the response
 * being built, and its operation.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Net.Http.Descriptors;

namespace MiroNor.Common.Net.Http.Dispatcher
{
    using System;
    using System.Net.Http;

    public interface IDispatcherOperationContext
    {
        Guid Id { get; }

        [NotNull]
        HttpRequestMessage IncomingRequest { get; }

        [NotNull]
        HttpResponseMessage OutgoingResponse { get; }

        [NotNull]
        IOperationDescriptor OperationDescriptor { get; }
    }
}

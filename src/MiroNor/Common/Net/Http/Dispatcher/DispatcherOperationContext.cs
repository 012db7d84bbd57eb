/*
 * Carries the state for one dispatched operation: an identifier drawn from Guid.NewGuid once per
 * instance and never changed, plus freely settable slots for the incoming request, outgoing
 * response and operation descriptor.
 */
namespace MiroNor.Common.Net.Http.Dispatcher
{
    using System;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using Annotations;
    using Descriptors;

    /// <summary>
    ///     Represents dispatching metadata associated with one operation.
    /// </summary>
    internal sealed class DispatcherOperationContext : IDispatcherOperationContext
    {
        public Guid Id { get; } = Guid.NewGuid();
        public HttpRequestMessage IncomingRequest { get; set; }
        public HttpResponseMessage OutgoingResponse { get; set; }
        public IOperationDescriptor OperationDescriptor { get; set; }
    }
}

/*
 * Request processor that writes one fixed, typed property value onto each outgoing request message
 * through SetProperty. It completes synchronously and runs at Normal order.
 */
namespace MiroNor.Common.Net.Http.Client.Behaviors
{
    using System.Threading.Tasks;
    using MiroNor.Common.Extensions;
    using Config;

    public class ClientPropertyRequestBehavior<TValue> : IRequestProcessor
    {
        public ParameterDefinition<TValue> Property { get; }

        public TValue Value { get; }

        public ProcessorOrder Order { get; } = ProcessorOrder.Normal;

        public ClientPropertyRequestBehavior(ParameterDefinition<TValue> property, TValue value)
        {
            Property = property;
            Value = value;
        }

        public Task ProcessAsync(IClientOperationContext operationContext)
        {
            // This runs on every pass of the processor pipeline, so a retried request gets the
            // value set again on its copy.
            operationContext.OutgoingRequest.SetProperty(Property, Value);
            return TaskEx.Completed;
        }
    }
}

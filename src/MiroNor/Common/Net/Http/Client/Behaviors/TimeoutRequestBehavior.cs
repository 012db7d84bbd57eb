/*
 * Request processor that caps the timeout in the request options at a configured value.
 */
namespace MiroNor.Common.Net.Http.Client.Behaviors
{
    using System;
    using System.Threading.Tasks;
    using MiroNor.Common.Extensions;

    public sealed class TimeoutRequestBehavior : IRequestProcessor
    {
        public TimeSpan Timeout { get; }

        public ProcessorOrder Order { get; } = ProcessorOrder.Normal;

        public TimeoutRequestBehavior(TimeSpan timeout)
        {
            Timeout = timeout;
        }

        public Task ProcessAsync(IClientOperationContext operationContext)
        {
            var timeout = operationContext.RequestOptions.Timeout;
            // An existing timeout is kept only if it is shorter than the configured one.
            // Otherwise, including when none is set, the configured value replaces it. For
            // example, with 30s configured, options of 5s stay at 5s and options of 60s become
            // 30s.
            if (timeout.HasValue && timeout.GetValueOrDefault() < Timeout)
            {
                return TaskEx.Completed;
            }

            operationContext.RequestOptions.Timeout = Timeout;
            return TaskEx.Completed;
        }
    }
}

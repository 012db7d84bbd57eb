/*
 * Request processor that stores the given time span as the RuntimeProperties.ConnectTimeout
 * property of each outgoing request and also exposes it as Timeout.
 */
namespace MiroNor.Common.Net.Http.Client.Behaviors
{
    using System;

    public sealed class ConnectTimeoutRequestBehavior : ClientPropertyRequestBehavior<TimeSpan>
    {
        public TimeSpan Timeout { get; }

        public ConnectTimeoutRequestBehavior(TimeSpan timeout)
            : base(RuntimeProperties.ConnectTimeout, timeout)
        {
            Timeout = timeout;
        }
    }
}

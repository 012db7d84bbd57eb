/*
 * Carries a caller-chosen connect timeout; its static Reference marker lets WithConnectTimeout
 * remove an earlier instance from a client before adding a new one.
 */
namespace MiroNor.Common.Net.Http.Behaviors
{
    using System;
    using System.Threading.Tasks;

    public sealed class ConnectTimeoutRequestBehavior : IWebApiRequestBehavior
    {
        internal static IWebApiRequestBehavior Reference { get; } = new WebApiRequestBehaviorReference(typeof(ConnectTimeoutRequestBehavior));

        public TimeSpan Timeout { get; }

        public ConnectTimeoutRequestBehavior(TimeSpan timeout)
        {
            Timeout = timeout;
        }

        public async Task Apply(WebApiRequestContext context)
        {
        }
    }
}

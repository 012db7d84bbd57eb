/*
 * Sets the client's overall request timeout when applied. Its Reference marker lets WithTimeout
 * remove an earlier instance before adding a new one, so repeated calls replace the setting.
 */
namespace MiroNor.Common.Net.Http.Behaviors
{
    using System;
    using System.Threading.Tasks;

    public sealed class TimeoutRequestBehavior : IWebApiRequestBehavior
    {
        internal static IWebApiRequestBehavior Reference { get; } = new WebApiRequestBehaviorReference(typeof(TimeoutRequestBehavior));

        public TimeSpan Timeout { get; }

        public TimeoutRequestBehavior(TimeSpan timeout)
        {
            Timeout = timeout;
        }

        public async Task Apply(WebApiRequestContext context)
        {
            // Each Apply overwrites the client's Timeout with this instance's value.
            context.Client.Timeout = Timeout;
        }
    }
}

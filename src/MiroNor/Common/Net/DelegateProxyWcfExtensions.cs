using System;
using System.ServiceModel;

using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Proxy;

namespace MiroNor.Common.Net
{
    /// <summary>
    /// Extension methods for retrying delegate proxies.
    /// </summary>
    public static class DelegateProxyWcfExtensions
    {
        /// <summary>
        /// Defaults for the single-argument overload: one retry after a 100 ms delay.
        /// </summary>
        private static readonly TimeSpan DefaultRetryTimeout = 100.Milliseconds();
        private const int DefaultRetryTimes = 1;

        /// <summary>
        /// Retry the Proxy once delay and if <see cref="System.TimeoutException" /> or <see cref="System.ServiceModel.CommunicationException" /> occurs
        /// </summary>
        [NotNull]
        public static RetryDelegateProxy<T> RetryLikeWcfChannel<T>([NotNull] this IDelegateProxy<T> proxy)
        {
            return RetryLikeWcfChannel(proxy, DefaultRetryTimeout, DefaultRetryTimes);
        }

        /// <summary>
        /// Retry the <paramref name="delegateProxy" /> <paramref name="retryTimes" /> times with a <paramref name="retryTimeout" /> delay in between, if <see cref="System.TimeoutException" />
        /// or <see cref="System.ServiceModel.CommunicationException" /> occurs.
        /// </summary>
        [NotNull]
        public static RetryDelegateProxy<T> RetryLikeWcfChannel<T>([NotNull] this IDelegateProxy<T> delegateProxy, TimeSpan retryTimeout, int retryTimes)
        {
            // FaultException derives from CommunicationException, so it has to be excluded
            // explicitly. Otherwise service-side faults, which come back as FaultException, would
            // be retried like transport failures.
            return delegateProxy.Retry().ForAtLeast(retryTimeout).ForAtLeast(retryTimes).ButOnlyFor<TimeoutException, CommunicationException>().ButNotFor<FaultException>();
        }
    }
}

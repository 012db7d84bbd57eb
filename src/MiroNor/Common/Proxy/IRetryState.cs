using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
    /// <summary>
    /// The state of a retry strategy during one call.
    /// </summary>
    public interface IRetryState
    {
        /// <summary>
        /// Votes on retrying after the given exception: true to retry, false to forbid retrying, null to abstain.
        /// A call is retried when at least one state votes true and none votes false.
        /// </summary>
        bool? ShouldRetry([NotNull] Exception cause);
    }
}

using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
    /// <summary>
    /// Decides when a failed call is retried.
    /// </summary>
    public interface IRetryStrategy
    {
        /// <summary>
        /// Creates the state for one call (with all its retries).
        /// </summary>
        [NotNull]
        IRetryState NewState();
    }
}

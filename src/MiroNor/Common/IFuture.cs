using System;

namespace MiroNor.Common
{
    /// <summary>
    /// Something that becomes ready once, at some point in time.
    /// </summary>
    public interface IFuture
    {
        /// <summary>
        /// Raised once when the future becomes ready; a handler added afterwards is invoked at once.
        /// </summary>
        event Action OnReady;

        /// <summary>
        /// Whether the future has already become ready.
        /// </summary>
        bool IsReady { get; }

        bool Wait();

        bool Wait(TimeSpan timeout);
    }
}

using System;

namespace MiroNor.Common.Net.WebSocket
{
    /// <summary>
    /// Getter-only settings. No range is declared for the int values. Zero or negative
    /// MaxWindowSize or MaxFailDelivers is not excluded here. The TimeSpan values carry their own
    /// units.
    /// </summary>
    public interface IWebSocketConfig
    {
        /// <summary>
        /// Gets a value indicating whether this is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        bool Enable { get; }
        /// <summary>
        /// Gets the size of the max window.
        /// </summary>
        /// <value>The size of the max window.</value>
        int MaxWindowSize { get; }
        /// <summary>
        /// Gets the ack timeout.
        /// </summary>
        /// <value>The ack timeout.</value>
        TimeSpan AckTimeout { get; }
        /// <summary>
        /// Gets the connection grace period.
        /// </summary>
        /// <value>The connection grace period.</value>
        TimeSpan ConnectionGracePeriod { get; }
        /// <summary>
        /// Gets the maximum fail delivers.
        /// </summary>
        /// <value>The maximum fail delivers.</value>
        int MaxFailDelivers { get; }
    }
}

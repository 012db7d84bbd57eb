using System;

namespace MiroNor.Common.Net.WebSocket
{
    /// <summary>
    /// Both events pass the raising pipeline and a Guid, so one handler can serve several pipelines
    /// and tell them apart.
    /// </summary>
    public interface IPipeline
    {
        /// <summary>
        /// Occurs when [connection closed].
        /// </summary>
        event Action<IPipeline, Guid> ConnectionClosed;
        /// <summary>
        /// Occurs when [connection opened].
        /// </summary>
        event Action<IPipeline, Guid> ConnectionOpened;
        /// <summary>
        /// Gets the session identifier.
        /// </summary>
        /// <value>The session identifier.</value>
        Guid SessionId { get; }
        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        int Count { get; }
    }
}

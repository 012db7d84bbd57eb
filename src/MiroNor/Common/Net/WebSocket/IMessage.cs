using System;

namespace MiroNor.Common.Net.WebSocket
{
    /// <summary>
    /// Lets code read Id, Timestamp and Type without knowing the content type.
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        Guid Id { get; set; }
        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        DateTime Timestamp { get; set; }
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        string Type { get; set; }
    }
    /// <summary>
    /// Adds typed Content on top of the untyped message fields.
    /// </summary>
    public interface IMessage<T> : IMessage
    {
        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        T Content { get; set; }
    }
}

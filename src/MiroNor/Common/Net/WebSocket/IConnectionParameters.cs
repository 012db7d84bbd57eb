using System;
using System.ServiceModel.Web;

namespace MiroNor.Common.Net.WebSocket
{
    public interface IConnectionParameters : IWebSocketConnectionParameters
    {
        /// <summary>
        /// Gets the session identifier.
        /// </summary>
        /// <value>The session identifier.</value>
        Guid SessionId { get; }
        /// <summary>
        /// This is the System.ServiceModel.Web enum, not the local MessageFormat.
        /// </summary>
        WebMessageFormat MessageFormat { get; }
    }
}

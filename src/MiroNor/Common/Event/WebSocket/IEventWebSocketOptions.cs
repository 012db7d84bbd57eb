/*
 * Extends the WebSocket connection parameters with a name filter and promiscuous and bidirectional
 * switches.
 */
using MiroNor.Common.Net.WebSocket;

namespace MiroNor.Common.Event.WebSocket
{
    public interface IEventWebSocketOptions : IWebSocketConnectionParameters
    {
        string NameFilter { get; }
        bool Promiscuous { get; }
        bool Bidirectional { get; }
    }
}

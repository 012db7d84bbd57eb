/*
 * Declares a single validity check for WebSocket connection parameters.
 */
namespace MiroNor.Common.Net.WebSocket
{
    public interface IWebSocketConnectionParameters
    {
        bool AreValid();
    }
}

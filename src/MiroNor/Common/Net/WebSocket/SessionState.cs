/*
 * Session states, with None as the zero value, then New, ReConnected, Reseted.
 */
namespace MiroNor.Common.Net.WebSocket
{
    public enum SessionState
    {
        None, New, ReConnected, Reseted
    }
}

/*
 * Message encodings; unlike WebMessageFormat, Xml is 0 and Json 1.
 */
namespace MiroNor.Common.Net.WebSocket
{
    public enum MessageFormat
    {
        Xml,
        Json
    }
}

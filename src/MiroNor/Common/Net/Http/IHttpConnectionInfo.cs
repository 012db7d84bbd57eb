/*
 * Addresses and ports of both ends of a connection, plus a separate set under the Original names.
 */
namespace MiroNor.Common.Net.Http
{
    public interface IHttpConnectionInfo
    {
        string ClientAddress { get; }

        int ClientPort { get; }

        string ServerAddress { get; }

        int ServerPort { get; }

        string OriginalClientAddress { get; }

        int OriginalClientPort { get; }

        string OriginalServerAddress { get; }

        int OriginalServerPort { get; }
    }
}

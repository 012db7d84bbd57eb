/*
 * Reasons a connection exception can carry, with None for no specific reason.
 */
namespace MiroNor.Common.Net.Http.Exceptions
{
    public enum ConnectionExceptionReason
    {
        None,
        NoDataConnection,
        ServerIsNotReachable
    }
}

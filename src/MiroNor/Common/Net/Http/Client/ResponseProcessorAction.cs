/*
 * Outcome a response processor reports: continue normally, retry, or stop.
 */
namespace MiroNor.Common.Net.Http.Client
{
    public enum ResponseProcessorAction
    {
        None,
        Retry,
        Break
    }
}

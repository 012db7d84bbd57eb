/*
 * Result of a response behavior; Result is null for the Retry, Continue and Break signals.
 */
namespace MiroNor.Common.Net.Http.Behaviors
{
    public interface IWebApiBehaviorResponse
    {
        HttpResponse Result { get; }
    }
}

/*
 * Inspects a received response and returns a behavior response carrying a result or a signal.
 */
namespace MiroNor.Common.Net.Http.Behaviors
{
    using System.Net.Http;
    using System.Threading.Tasks;

    public interface IWebApiResponseBehavior
    {
        Task<IWebApiBehaviorResponse> Apply<T>(WebApiRequest request, HttpResponseMessage response);
    }
}

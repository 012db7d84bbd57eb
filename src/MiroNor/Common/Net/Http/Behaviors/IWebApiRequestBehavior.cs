/*
 * A step that adjusts the request context, usually its client, before sending.
 */
using System.Threading.Tasks;

namespace MiroNor.Common.Net.Http.Behaviors
{
    public interface IWebApiRequestBehavior
    {
        Task Apply(WebApiRequestContext context);
    }
}

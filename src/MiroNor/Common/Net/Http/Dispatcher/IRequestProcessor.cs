/*
 * Service-side step run on a dispatched call's context.
 */
using System.Threading.Tasks;

namespace MiroNor.Common.Net.Http.Dispatcher
{
    public interface IRequestProcessor
    {
        Task ProcessAsync(IDispatcherOperationContext operationContext);
    }
}

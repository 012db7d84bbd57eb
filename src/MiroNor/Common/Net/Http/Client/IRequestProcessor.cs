/*
 * Client step run on the outgoing call, placed in sequence by its Order.
 */
using System.Threading.Tasks;

namespace MiroNor.Common.Net.Http.Client
{
    public interface IRequestProcessor
    {
        ProcessorOrder Order { get; }

        Task ProcessAsync(IClientOperationContext operationContext);
    }
}

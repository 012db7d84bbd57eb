/*
 * Client step run on the response, returning None, Retry or Break.
 */
using System.Threading.Tasks;

namespace MiroNor.Common.Net.Http.Client
{
    public interface IResponseProcessor
    {
        ProcessorOrder Order { get; }

        Task<ResponseProcessorAction> ProcessAsync(IClientOperationContext operationContext);
    }
}

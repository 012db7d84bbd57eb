/*
 * Declares a cancellable log upload that yields a string result.
 */
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.Diagnostic
{
    public interface ILogsUploader
    {
        Task<string> UploadLogsAsync(CancellationToken cancellation);
    }
}

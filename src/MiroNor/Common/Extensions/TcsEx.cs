/*
 * Each read builds a new TaskCompletionSource whose continuations run asynchronously, not inline
 * in the setting call.
 */
using System.Threading.Tasks;

namespace MiroNor.Common.Extensions
{
    public static class TcsEx<T>
    {
        #region Asynchronous

        public static TaskCompletionSource<T> Asynchronous => new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        #endregion
    }
}

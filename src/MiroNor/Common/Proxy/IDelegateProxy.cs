using System;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
    /// <summary>
    /// Gives access to a value only through delegates, so that the proxy can decide how the value is obtained,
    /// retried or replaced.
    /// </summary>
    public interface IDelegateProxy<out T> : IDisposable
    {
        /// <summary>
        /// T is covariant (out), so an IDelegateProxy&lt;string&gt; can be passed where an
        /// IDelegateProxy&lt;object&gt; is expected.
        /// </summary>
        void Do([NotNull] Action<T> action);

        TResult Do<TResult>([NotNull] Func<T, TResult> func);

        [NotNull]
        Task DoAsync([NotNull] Func<T, Task> action);

        [NotNull]
        Task<TResult> DoAsync<TResult>([NotNull] Func<T, Task<TResult>> func);
    }
}

/*
 * A proxy without a value. Every method skips the delegate, Do returns default(TResult), the async
 * methods return completed tasks, and Dispose does nothing.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Proxy
{
  public sealed class NullDelegateProxy<T>
    : IDelegateProxy<T>
  {
    public void Do (Action<T> action)
    {
    }

    public TResult Do<TResult> (Func<T, TResult> func)
    {
      return default (TResult);
    }

    [Pure, NotNull]
    public Task DoAsync (Func<T, Task> action)
    {
      return TaskEx.Completed;
    }

    [Pure, NotNull]
    public Task<TResult> DoAsync<TResult> (Func<T, Task<TResult>> func)
    {
      return Task.FromResult (default (TResult));
    }

    public void Dispose ()
    {
    }
  }
}

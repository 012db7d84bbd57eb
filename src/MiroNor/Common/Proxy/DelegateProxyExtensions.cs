/*
 * Fluent helpers that wrap a proxy. DontDispose keeps disposal from reaching the inner proxy, and
 * Retry adds a RetryDelegateProxy. ForAtLeast, ButOnlyFor and ButNotFor each return a new retry
 * proxy with one more strategy added through ButWith. Because ButWith creates a new proxy, the
 * proxy these are called on keeps its own strategy list.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
  public static class DelegateProxyExtensions
  {
    [Pure, NotNull]
    public static IDelegateProxy<T> DontDispose<T> ([NotNull] this IDelegateProxy<T> delegateProxy)
    {
      return new DontDisposeDelegateProxy<T> (delegateProxy);
    }

    [Pure, NotNull]
    public static RetryDelegateProxy<T> Retry<T> ([NotNull] this IDelegateProxy<T> innerProxy)
    {
      return new RetryDelegateProxy<T> (innerProxy);
    }

    /// <summary>
    /// Marked obsolete as an error, so calling Retry on a RetryDelegateProxy fails to compile.
    /// Overload resolution prefers this overload over the IDelegateProxy one.
    /// </summary>
    [Pure, NotNull, Obsolete ("Putting a retry around a retry is probably not as intended.", true)]
    public static RetryDelegateProxy<T> Retry<T>([NotNull] this RetryDelegateProxy<T> innerProxy)
    {
      return new RetryDelegateProxy<T>(innerProxy);
    }

    [Pure, NotNull]
    public static RetryDelegateProxy<T> ForAtLeast<T> ([NotNull] this RetryDelegateProxy<T> retryDelegateProxy, TimeSpan retryTimeout)
    {
      return retryDelegateProxy.ButWith (new TimeoutRetryStrategy (retryTimeout));
    }

    [Pure, NotNull]
    public static RetryDelegateProxy<T> ForAtLeast<T>([NotNull] this RetryDelegateProxy<T> retryDelegateProxy, TimeSpan retryTimeout, [NotNull] Timing.IClock clock)
    {
      return retryDelegateProxy.ButWith(new TimeoutRetryStrategy(retryTimeout, clock));
    }

    /// <summary>
    /// Adds a strategy built from a count of retries instead of a time span.
    /// </summary>
    [Pure, NotNull]
    public static RetryDelegateProxy<T> ForAtLeast<T>([NotNull] this RetryDelegateProxy<T> retryDelegateProxy, int retryTimes)
    {
      return retryDelegateProxy.ButWith(new TimesRetryStrategy(retryTimes));
    }

    /// <summary>
    /// This alone never allows a retry. The allowed-exception strategy only vetoes non-matching
    /// exceptions, so another strategy, such as ForAtLeast, must vote true.
    /// </summary>
    [Pure, NotNull]
    public static RetryDelegateProxy<T> ButOnlyFor<T> ([NotNull] this RetryDelegateProxy<T> retryDelegateProxy, [NotNull] params Type[] exceptionTypes)
    {
      return retryDelegateProxy.ButWith (new AllowedExceptionRetryStrategy (exceptionTypes));
    }

    [Pure, NotNull]
    public static RetryDelegateProxy<T> ButNotFor<T>([NotNull] this RetryDelegateProxy<T> retryDelegateProxy, [NotNull] params Type[] exceptionTypes)
    {
      return retryDelegateProxy.ButWith(new DisallowedExceptionRetryStrategy(exceptionTypes));
    }
  }

  /// <summary>
  /// Forwards every call to the inner proxy but ignores Dispose, so the inner proxy can be shared
  /// and left for its owner to dispose.
  /// </summary>
  public sealed class DontDisposeDelegateProxy<T>
      : IDelegateProxy<T>
  {
    [NotNull]
    private readonly IDelegateProxy<T> _innerProxy;

    public DontDisposeDelegateProxy([NotNull] IDelegateProxy<T> innerProxy)
    {
      _innerProxy = innerProxy ?? throw new ArgumentNullException (nameof (innerProxy));
    }

    public void Do ([NotNull] Action<T> action)
    {
      _innerProxy.Do (action);
    }

    public TResult Do<TResult> ([NotNull] Func<T, TResult> func)
    {
      return _innerProxy.Do (func);
    }

    [NotNull]
    public Task DoAsync ([NotNull] Func<T, Task> action)
    {
      return _innerProxy.DoAsync (action);
    }

    [NotNull]
    public Task<TResult> DoAsync<TResult> ([NotNull] Func<T, Task<TResult>> func)
    {
      return _innerProxy.DoAsync (func);
    }
    
    void IDisposable.Dispose ()
    {
      // This intentionally does not call the inner proxy's Dispose as it otherwise would not be a don't-dispose proxy.
    }
  }
}

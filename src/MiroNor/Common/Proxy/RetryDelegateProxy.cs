/*
 * Runs each call through the inner proxy and, when it throws, asks every retry strategy whether to
 * try again. Each call gets fresh retry states, so timeouts start over per call. The attempt
 * repeats at once, with no delay, until a state vetoes or none votes to retry, and then the last
 * exception is rethrown. ButWith and the ButOnlyFor and ButNotFor helpers return a new proxy with
 * one more strategy and leave this one unchanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
  public sealed class RetryDelegateProxy<T>
      : IDelegateProxy<T>
  {
    [NotNull]
    private readonly IRetryStrategy[] _retryStrategies;
    [NotNull]
    private readonly IDelegateProxy<T> _innerProxy;

    public RetryDelegateProxy ([NotNull] IDelegateProxy<T> innerProxy)
    {
      _innerProxy = innerProxy ?? throw new ArgumentNullException (nameof (innerProxy));

      // With no strategies ShouldRetry always returns false, so a bare Retry() rethrows the first
      // exception.
      _retryStrategies = new IRetryStrategy[0];
    }

    private RetryDelegateProxy ([NotNull] RetryDelegateProxy<T> source, [NotNull] IRetryStrategy additionalStrategy)
    {
      _innerProxy = source._innerProxy;

      _retryStrategies = source._retryStrategies;
      // Array.Resize allocates a new array and copies the entries, so the source proxy's list is
      // left as it was. Strategies stay in the order they were added.
      Array.Resize (ref _retryStrategies, _retryStrategies.Length + 1);
      _retryStrategies[_retryStrategies.Length - 1] = additionalStrategy;
    }

    [Pure, NotNull]
    public RetryDelegateProxy<T> ButWith ([NotNull] IRetryStrategy retryStrategy)
    {
      if (retryStrategy == null) throw new ArgumentNullException (nameof (retryStrategy));

      return new RetryDelegateProxy<T> (this, retryStrategy);
    }
    
    public void Do ([NotNull] Action<T> action)
    {
      // States are created once per call and shared by all attempts of that call, so a timeout is
      // measured from the first attempt.
      var retryStates = CreateNewRetryStates();

      for (;;)
      {
        try
        {
          _innerProxy.Do (action);
          // ReSharper disable once AssignNullToNotNullAttribute
          return;
        }
        catch (Exception e)
        {
          // A bare throw rethrows the original exception and keeps its stack trace.
          if (!ShouldRetry (retryStates, e))
            throw;
        }
      }
    }

    [Pure]
    public TResult Do<TResult> ([NotNull] Func<T, TResult> func)
    {
      var retryStates = CreateNewRetryStates();

      for (;;)
      {
        try
        {
          // ReSharper disable once AssignNullToNotNullAttribute
          return _innerProxy.Do (func);
        }
        catch (Exception e)
        {
          if (!ShouldRetry (retryStates, e))
            throw;
        }
      }
    }

    [Pure, NotNull]
    public async Task DoAsync([NotNull] Func<T, Task> action)
    {
      var retryStates = CreateNewRetryStates();

      for (;;)
      {
        try
        {
          // ConfigureAwait(false) means retries do not resume on the caller's synchronization
          // context.
          await _innerProxy.DoAsync(action).ConfigureAwait(false);
          // ReSharper disable once AssignNullToNotNullAttribute
          return;
        }
        catch (Exception e)
        {
          if (!ShouldRetry(retryStates, e))
            throw;
        }
      }
    }

    [Pure, NotNull]
    public async Task<TResult> DoAsync<TResult>([NotNull] Func<T, Task<TResult>> func)
    {
      var retryStates = CreateNewRetryStates();

      for (;;)
      {
        try
        {
          // ReSharper disable once AssignNullToNotNullAttribute
          return await _innerProxy.DoAsync(func).ConfigureAwait(false);
        }
        catch (Exception e)
        {
          if (!ShouldRetry(retryStates, e))
            throw;
        }
      }
    }

    [Pure, NotNull]
    private IRetryState[] CreateNewRetryStates()
    {
      var states = new IRetryState[_retryStrategies.Length];
      for (int i = 0; i < states.Length; i++)
      {
        states[i] = _retryStrategies[i].NewState();
      }
      return states;
    }

    [Pure]
    private static bool ShouldRetry ([NotNull] IRetryState[] retryStates, [NotNull] Exception e)
    {
      // Every state is asked, even after one has returned false, so each state sees each
      // exception.
      var results = new bool?[retryStates.Length];
      for (int i = 0; i < results.Length; i++)
      {
        results[i] = retryStates[i].ShouldRetry (e);
      }

      // A retry needs at least one true and no false, and null counts as an abstention. Example:
      // timeout says true and the disallowed-exception strategy says null, so the call is retried;
      // if the latter says false, the exception is rethrown.
      return results.Contains (true) && !results.Contains (false);
    }

    /// <summary>
    /// Disposes the inner proxy; wrap it with DontDispose to keep it alive.
    /// </summary>
    public void Dispose ()
    {
      _innerProxy.Dispose ();
    }

    /// <summary>
    /// Generic shortcuts for the params-array extension methods; each one adds a single allowed- or
    /// disallowed-exception strategy.
    /// </summary>
    [Pure, NotNull]
    public RetryDelegateProxy<T> ButOnlyFor<TException1>()
      where TException1 : Exception
    {
      return ButWith (new AllowedExceptionRetryStrategy (typeof (TException1)));
    }

    [Pure, NotNull]
    public RetryDelegateProxy<T> ButOnlyFor<TException1, TException2>()
      where TException1 : Exception
      where TException2 : Exception
    {
      return ButWith (new AllowedExceptionRetryStrategy (typeof (TException1), typeof (TException2)));
    }

    [Pure, NotNull]
    public RetryDelegateProxy<T> ButOnlyFor<TException1, TException2, TException3>()
      where TException1 : Exception
      where TException2 : Exception
      where TException3 : Exception
    {
      return ButWith (new AllowedExceptionRetryStrategy (typeof (TException1), typeof (TException2), typeof (TException3)));
    }

    [Pure, NotNull]
    public RetryDelegateProxy<T> ButNotFor<TException1>()
      where TException1 : Exception
    {
      return ButWith (new DisallowedExceptionRetryStrategy (typeof (TException1)));
    }

    [Pure, NotNull]
    public RetryDelegateProxy<T> ButNotFor<TException1, TException2>()
      where TException1 : Exception
      where TException2 : Exception
    {
      return ButWith (new DisallowedExceptionRetryStrategy (typeof (TException1), typeof (TException2)));
    }

    [Pure, NotNull]
    public RetryDelegateProxy<T> ButNotFor<TException1, TException2, TException3>()
      where TException1 : Exception
      where TException2 : Exception
      where TException3 : Exception
    {
      return ButWith (new DisallowedExceptionRetryStrategy (typeof (TException1), typeof (TException2), typeof (TException3)));
    }
  }
}

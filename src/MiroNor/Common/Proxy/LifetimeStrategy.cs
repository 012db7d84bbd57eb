/*
 * Factory helpers for lifetime strategies. New builds a delegate-based strategy, Disposable adds a
 * destroyer that calls Dispose on each value, and Value wraps an existing value.
 */
using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
  public static class LifetimeStrategy
  {
    [Pure, NotNull]
    public static ILifetimeStrategy<T> New<T> ([NotNull] Func<T> creator, [CanBeNull] Action<T> destroyer)
    {
      return new DelegateLifetimeStrategy<T>(creator, destroyer);
    }

    [Pure, NotNull]
    public static ILifetimeStrategy<T> New<T>([NotNull] Func<T> creator, [CanBeNull] Func<T, Exception, bool> validator = null, [CanBeNull] Action<T> destroyer = null)
    {
      return new DelegateLifetimeStrategy<T>(creator, validator, destroyer);
    }

    [Pure, NotNull]
    public static ILifetimeStrategy<TDisposable> Disposable<TDisposable> ([NotNull] Func<TDisposable> creator, [CanBeNull] Func<TDisposable, Exception, bool> validator = null)
        where TDisposable : IDisposable
    {
      // Without a validator the default one applies, so a disposable value counts as invalid after
      // any exception.
      return new DelegateLifetimeStrategy<TDisposable> (
          creator,
          validator,
          disposable => disposable.Dispose()
      );
    }

    [Pure, NotNull]
    public static ValueWrappingLifetimeStrategy<T> Value<T>([NotNull] T value)
    {
      return new ValueWrappingLifetimeStrategy<T> (value);
    }
  }
}

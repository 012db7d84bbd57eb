/*
 * Factory entry points. Null gives a proxy that never runs its delegates, and For wraps either a
 * single value or a lifetime strategy in a SimpleDelegateProxy.
 */
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
  public static class DelegateProxy
  {
    [Pure, NotNull]
    public static IDelegateProxy<T> Null<T>()
    {
      return new NullDelegateProxy<T>();
    }

    [Pure, NotNull]
    public static SimpleDelegateProxy<T> For<T> (T value)
    {
      return new SimpleDelegateProxy<T> (value);
    }

    [Pure, NotNull]
    public static SimpleDelegateProxy<T> For<T> ([NotNull] ILifetimeStrategy<T> lifetimeStrategy)
    {
      return new SimpleDelegateProxy<T> (lifetimeStrategy);
    }
  }
}

/*
 * Wraps a strategy in a DelegateLifetimeStrategy that forwards create, validate and destroy, so
 * disposing the wrapper does not reach the inner strategy.
 */
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
  public static class LifetimeStrategyExtensions
  {
    [Pure, NotNull]
    public static ILifetimeStrategy<T> DontDispose<T> ([NotNull] this ILifetimeStrategy<T> lifetimeStrategy)
    {
      return new DelegateLifetimeStrategy<T> (lifetimeStrategy.CreateNew, lifetimeStrategy.IsValid, lifetimeStrategy.Destroy);
    }
  }
}

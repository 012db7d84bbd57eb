/*
 * Builds a lifetime strategy from delegates: CreateNew, IsValid and Destroy each call the supplied
 * function. A missing validator makes every value count as invalid after an exception, and a
 * missing destroyer does nothing.
 */
using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
  public sealed class DelegateLifetimeStrategy<T>
      : ILifetimeStrategy<T>
      , IDisposable
  {
    [NotNull]
    private readonly Func<T> _creator;
    [NotNull]
    private readonly Func<T, Exception, bool> _validator;
    [NotNull]
    private readonly Action<T> _destroyer;

    public DelegateLifetimeStrategy ([NotNull] Func<T> creator, [CanBeNull] Action<T> destroyer)
        : this (creator, (Func<T, Exception, bool>) null, destroyer)
    {
    }

    public DelegateLifetimeStrategy ([NotNull] Func<T> creator, [CanBeNull] Func<T, Exception, bool> validator = null, [CanBeNull] Action<T> destroyer = null)
    {
      _creator = creator ?? throw new ArgumentNullException (nameof (creator));
      _validator = validator ?? DefaultValidator;
      _destroyer = destroyer ?? DefaultDestroyer;
    }

    public T CreateNew ()
    {
      return _creator();
    }

    public bool IsValid (T value, [NotNull] Exception exception)
    {
      return _validator (value, exception);
    }

    private static bool DefaultValidator (T value, Exception exception)
    {
      return false;
    }

    public void Destroy (T value)
    {
      _destroyer (value);
    }

    private static void DefaultDestroyer (T value)
    {
    }

    /// <summary>
    /// Dispose does nothing, and values already created are not destroyed here.
    /// </summary>
    void IDisposable.Dispose ()
    {
    }
  }
}

/*
 * Vetoes a retry unless the exception is an instance of one of the given types. On a match it
 * returns null and leaves the decision to the other strategies, so it never causes a retry by
 * itself.
 */
using System;
using System.Linq;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
  public sealed class AllowedExceptionRetryStrategy
    : IRetryStrategy
    , IRetryState
  {
    [NotNull]
    private readonly Type[] _exceptionTypes;

    public AllowedExceptionRetryStrategy([NotNull] params Type[] exceptionTypes)
    {
      // Cloned so that later changes to the caller's array do not change the list.
      _exceptionTypes = (Type[]) exceptionTypes.Clone();
    }

    [Pure, NotNull]
    public IRetryState NewState()
    {
      return this;
    }

    [Pure]
    bool? IRetryState.ShouldRetry([NotNull] Exception cause)
    {
      return _exceptionTypes.Any (type => type.IsInstanceOfType (cause)) ? default (bool?) : false;
    }
  }
}

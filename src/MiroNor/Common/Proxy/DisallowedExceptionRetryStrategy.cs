/*
 * Vetoes a retry when the exception is an instance of any given type, and otherwise returns null
 * to abstain. It keeps no per-call state, so NewState returns the instance itself.
 */
using System;
using System.Linq;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
  public sealed class DisallowedExceptionRetryStrategy
    : IRetryStrategy
    , IRetryState
  {
    [NotNull]
    private readonly Type[] _exceptionTypes;

    public DisallowedExceptionRetryStrategy([NotNull] params Type[] exceptionTypes)
    {
      _exceptionTypes = (Type[])exceptionTypes.Clone();
    }

    [Pure, NotNull]
    public IRetryState NewState()
    {
      return this;
    }

    [Pure]
    bool? IRetryState.ShouldRetry([NotNull] Exception cause)
    {
      return _exceptionTypes.Any (type => type.IsInstanceOfType (cause)) ? false : default (bool?);
    }
  }
}

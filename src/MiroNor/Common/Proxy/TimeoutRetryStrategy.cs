/*
 * Votes to retry until a deadline that is fixed when NewState runs, which is at the start of each
 * proxy call. After the deadline it abstains rather than vetoing.
 */
using System;
using MiroNor.Common.Annotations;
using MiroNor.Common.Timing;

namespace MiroNor.Common.Proxy
{
  public sealed class TimeoutRetryStrategy
    : IRetryStrategy
  {
    private readonly TimeSpan _timeout;
    [NotNull]
    private readonly IClock _clock;

    public TimeoutRetryStrategy (TimeSpan timeout)
      : this (timeout, Clock.Default)
    {
    }

    public TimeoutRetryStrategy (TimeSpan timeout, [NotNull] IClock clock)
    {
      _timeout = timeout;
      _clock = clock ?? throw new ArgumentNullException (nameof (clock));
    }

    [NotNull]
    public IRetryState NewState ()
    {
      return new State (_timeout, _clock);
    }

    private sealed class State
      : IRetryState
    {
      [NotNull]
      private readonly IClock _clock;
      private readonly DateTime _retryLast;

      public State (TimeSpan timeout, [NotNull] IClock clock)
      {
        _clock = clock;
        // Example: a state created at 12:00:00 with a 5 s timeout votes true for exceptions up to
        // and including 12:00:05.
        _retryLast = clock.UtcNow + timeout;
      }

      public bool? ShouldRetry ([NotNull] Exception cause)
      {
        return _clock.UtcNow <= _retryLast ? true : default (bool?);
      }
    }
  }
}

/*
 * Factory for retry counters. Each NewState starts a fresh counter at the configured count, so
 * operations do not share retries.
 */
using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
    public sealed class TimesRetryStrategy: IRetryStrategy
    {
        private readonly int _retries;

        public TimesRetryStrategy(int retries)
        {
            _retries     = retries;
        }
        
        [NotNull]
        public IRetryState NewState() => new State(_retries);

        private sealed class State : IRetryState
        {
            private int _retries; // mutable!

            public State(int retries)
            {
                _retries = retries;
            }

            /// <summary>
            /// Returns true for the first _retries calls and null after that, and never returns
            /// false. With retries 2 the results are true, true, null, and with zero or a negative
            /// count the first result is null. The cause is ignored.
            /// </summary>
            public bool? ShouldRetry([NotNull] Exception cause)
            {
                if (_retries <= 0)
                    return null;

                _retries--;

                return true; // i.e. retry once more
            }
        }
    }
}

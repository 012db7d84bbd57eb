using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Extensions;
using MiroNor.Common.Timing;

namespace MiroNor.Common.Collections
{
    /// <summary>
    /// Each value is stored with an expiry of now plus the timeout. Every read or write pushes the
    /// expiry out again, and a Collector removes entries whose expiry has passed.
    /// </summary>
    public sealed class Cache<TKey, TValue> : IDisposable
    {
        private readonly TimeSpan _timeout;
        private readonly IClock _clock;
        private readonly Collector _collector;
        public Cache(TimeSpan timeout)
            : this(timeout, new SystemClock()) { }

        public Cache(TimeSpan timeout, IClock clock)
        {
            if (timeout <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(timeout), "Timeout must be positive.");

            _timeout = timeout;
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            // _dict is declared further down, but field initializers run before the constructor
            // body, so it is already set here.
            _collector = new Collector(_dict, timeout, clock);
        }

        /// <summary>
        /// Gets or sets the value associated with the specified key, and updates its last access time.
        /// </summary>
        /// <param name="key">The key of the value to get or set.</param>
        public TValue this[TKey key]
        {
            get
            {
                Expirable<TValue> entry;
                do
                {
                    // Throws KeyNotFoundException for a missing key. The loop repeats when another
                    // thread replaced the entry between this read and the touch.
                    entry = _dict[key];
                } while (!TryTouch(key, entry));
                return entry.Value;
            }
            // Replaces any existing entry with one that has a fresh expiry.
            set { _dict[key] = NewExpirable(value); }
        }

        /// <summary>
        /// Gets the timeout period of this cache.
        /// </summary>
        public TimeSpan Timeout => _timeout;

        /// <summary>
        /// Returns True If the key wouldn't exist given the time.
        /// </summary>
        public bool HasTimedout(DateTime time)
        {
            // True when the given time, taken as UTC, is at or before the collector's last run.
            return _collector.HasTimedOut(time.ToUniversalTime());
        }

        /// <summary>
        /// Adds a key/value pair to the cache, and updates its last access time.
        /// </summary>
        public TValue GetOrAdd(TKey key, TValue value)
        {
            var newExp = NewExpirable(value);
            // If the key exists, the stored value is kept with a fresh expiry and the given value
            // is ignored. The stored value is returned either way.
            return _dict.AddOrUpdate(key,
                newExp,
                (k, oldExp) => NewExpirable(oldExp.Value)).Value;
        }

        private readonly ConcurrentDictionary<TKey, Expirable<TValue>> _dict = new ConcurrentDictionary<TKey, Expirable<TValue>>();

        /// <summary>
        /// Attempts to get the value associated with the specified key from the cache, returning a value indicating its success, and updating its last access time.
        /// </summary>
        /// <param name="key">The key of the value to get.</param>
        /// <param name="value">When this method returns, contains the value associated with the specified key, if the key is found; otherwise, the default value for the type of the value parameter.</param>
        public bool TryGetValue(TKey key, out TValue value)
        {
            // Retries while the entry keeps being replaced concurrently. It returns false once the
            // key is gone.
            while (_dict.TryGetValue(key, out var entry))
            {
                value = entry.Value;
                if (TryTouch(key, entry))
                    return true;
            }
            value = default;
            return false;
        }

        /// <summary>
        /// Queries the cache.
        /// </summary>
        /// <param name="predicate">A function to test each item for a condition.</param>
        public IEnumerable<KeyValuePair<TKey, TValue>> Where(Func<KeyValuePair<TKey, TValue>, bool> predicate)
        {
            // Matching entries have their expiry refreshed and non-matching ones do not. Keys
            // removed during the loop are skipped.
            foreach (var key in _dict.Keys)
                if (TryGetValue(key, predicate, out var kvp))
                    yield return kvp;
        }

        private bool TryGetValue(TKey key, Func<KeyValuePair<TKey, TValue>, bool> predicate, out KeyValuePair<TKey, TValue> kvp)
        {
            while (_dict.TryGetValue(key, out var entry))
            {
                kvp = KeyValuePair.New(key, entry.Value);
                if (!predicate(kvp))
                    return false;
                if (TryTouch(key, entry))
                    return true;
            }
            kvp = default;
            return false;
        }

        private bool TryTouch(TKey key, Expirable<TValue> oldExp)
        {
            var newExp = NewExpirable(oldExp.Value);
            // Expirable does not override Equals, so this succeeds only if the stored entry is
            // still the same instance that was read.
            return _dict.TryUpdate(key, newExp, oldExp);
        }

        private Expirable<TValue> NewExpirable(TValue value)
        {
            // For example, with a timeout of 5 minutes, an entry touched at 12:00:00 UTC expires
            // at 12:05:00.
            return new Expirable<TValue>(value, _clock.UtcNow + _timeout);
        }

        /// <summary>
        /// Removes a value with the specified key from the cache and returns it.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public bool TryRemove(TKey key, out TValue value)
        {
            if (_dict.TryRemove(key, out var result))
            {
                value = result.Value;
                return true;
            }
            value = default;
            return false;
        }

        private sealed class Expirable<T>
        {
            private readonly T _value;
            private readonly DateTime _expiry;

            public Expirable(T value, DateTime expiry)
            {
                _value = value;
                _expiry = expiry;
            }

            public T Value => _value;
            public DateTime Expiry => _expiry;
        }

        public void Dispose()
        {
            _dict?.Clear();
            _collector?.Dispose();
            // Keeps the finalizer from running Dispose a second time after an explicit call.
            GC.SuppressFinalize(this);
        }

        ~Cache()
        {
            Dispose();
        }

        private sealed class Collector : IDisposable
        {
            private readonly ICollection<KeyValuePair<TKey, Expirable<TValue>>> _dict;
            private readonly IClock _clock;
            private readonly ITimer _timer;
            private readonly TimeSpan _timeout;
            private static readonly TimeSpan MaxTimerTimeout = TimeSpan.FromMinutes(10);

            /// <summary>
            /// DateTime is a struct and cannot be volatile, so it is held through a reference.
            /// </summary>
            private volatile Wrapper<DateTime> _lastCollect;
            public Collector(ConcurrentDictionary<TKey, Expirable<TValue>> dict, TimeSpan timeout, IClock clock)
            {
                _dict = dict;
                _clock = clock;
                _timer = _clock.CreateTimer(Collect);
                // The collection period is capped at 10 minutes. A 1-hour timeout collects every
                // 10 minutes, and a 30-second timeout every 30 seconds.
                _timeout = MaxTimerTimeout < timeout ? MaxTimerTimeout : timeout;
                // One tick before now, so that before the first collection only times earlier than
                // construction count as timed out.
                _lastCollect = (Wrapper<DateTime>)_clock.UtcNow.AddTicks(-1);
                ResetCollectTimer();
            }

            private void ResetCollectTimer()
            {
                _timer.Change(_timeout);
            }

            private void Collect()
            {
                // The next run is scheduled before scanning, so a throwing OnTimedout does not
                // stop later collections.
                ResetCollectTimer();
                _lastCollect = (Wrapper<DateTime>)_clock.UtcNow;
                // Removal through ICollection takes effect only if the key still holds this same
                // entry, so an entry touched meanwhile survives. OnTimedout runs only for entries
                // this pass removed.
                foreach (var kvp in _dict.Where(kvp => HasTimedOut(kvp.Value.Expiry)))
                    if (_dict.Remove(kvp))
                        (kvp.Value.Value as ICacheEntry)?.OnTimedout();
            }
           
            public bool HasTimedOut(DateTime utcTime)
            {
                return utcTime <= (DateTime)_lastCollect;
            }

            public void Dispose()
            {
                _timer.Dispose();
            }
        }
    }
}

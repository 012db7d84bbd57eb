/*
 * Holds a value fetched by an asynchronous function and refreshes it by age. A read older than the
 * max age waits for a refresh. A read older than the lazy age starts a refresh in the background
 * and returns the current value. Only one fetch runs at a time, and concurrent requests share its
 * task. Each successful fetch stamps the time, stores the value and raises change events on the
 * thread pool.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Timing;

namespace MiroNor.Common.Utils
{
    public sealed class CachedValue<TValue> : IObservableValue<TValue> where TValue : class
    {
        /// <summary>
        /// Bounds how long a read of an expired value waits for the fetch.
        /// </summary>
        private static readonly TimeSpan RenewTimeout = 30.Seconds();

        private readonly Func<TValue, Task<TValue>> _getValue;
        private readonly TimeSpan _lazyRenewValueAge;
        private readonly TimeSpan _maxValueAge;
        private readonly IClock _clock;
        /// <summary>
        /// Non-null only while a fetch is running; it is swapped atomically so concurrent callers
        /// reuse it.
        /// </summary>
        private TaskCompletionSource<TValue> _getValueTask;
        private TValue _value;
        /// <summary>
        /// Starting at MinValue makes the first read count as expired, so that read waits for the
        /// first fetch.
        /// </summary>
        private DateTime _valueTimestamp = DateTime.MinValue;

        public CachedValue(
            [NotNull] Func<Task<TValue>> getNewValue,
            TimeSpan lazyRenewValueAge,
            TimeSpan maxValueAge,
            [CanBeNull] IClock clock = null)
            : this(_ => getNewValue(), lazyRenewValueAge, maxValueAge, clock)
        {
        }

        public CachedValue(
            [NotNull] Func<TValue, Task<TValue>> getValue,
            TimeSpan lazyRenewValueAge,
            TimeSpan maxValueAge,
            [CanBeNull] IClock clock = null)
        {
            _getValue = getValue;
            _lazyRenewValueAge = lazyRenewValueAge;
            _maxValueAge = maxValueAge;
            _clock = clock ?? MiroNor.Common.Timing.Clock.Default;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        public TValue Value => GetValue();
        object IObservableValue.Value => Value;

        public void Invalidate()
        {
            // Resetting the timestamp makes every read wait, as for an expired value, until the
            // next successful fetch.
            _valueTimestamp = DateTime.MinValue;
            RenewValue().Touch();
        }

        public void Update(TValue newValue)
        {
            Update(_value, newValue);
        }

        private TValue GetValue()
        {
            // For example, with a lazy age of 1 min and a max age of 5 min, an age of 2 min
            // returns the current value and starts a background fetch, while an age of 6 min waits
            // for the fetch.
            var valueAge = _clock.UtcNow - _valueTimestamp;
            if (valueAge > _maxValueAge)
            {
                var oldValue = _value;
                RenewValue().WaitAsync(RenewTimeout, _clock).Wait();
                // A fetch that leaves null falls back to the value seen before waiting.
                return _value ?? oldValue;
            }

            if (valueAge > _lazyRenewValueAge)
            {
                RenewValue().Touch();
            }

            return _value;
        }

        private Task RenewValue()
        {
            var oldValue = _value;
            var tcs = new TaskCompletionSource<TValue>();
            var wasStored = Interlocked.CompareExchange(ref _getValueTask, tcs, null);
            if (wasStored != null)
            {
                return wasStored.Task;
            }

            try
            {
                // The fetch receives the current value, so it can build on it or return it
                // unchanged.
                _getValue(oldValue).ContinueWith(t =>
                {
                    // On failure the value and timestamp stay as they were, so the next read
                    // retries; the task still completes, carrying the old value.
                    if (t.IsFaulted || t.IsCanceled)
                    {
                        Interlocked.CompareExchange(ref _getValueTask, null, tcs);
                        tcs.TrySetResult(oldValue);
                    }
                    else
                    {
                        var newValue = t.Result;
                        Update(oldValue, newValue);
                        // The slot is cleared only after Update, so a caller arriving in between
                        // joins this finished fetch instead of starting another.
                        Interlocked.CompareExchange(ref _getValueTask, null, tcs);
                        tcs.TrySetResult(newValue);
                    }
                });
            }
            catch
            {
                // A synchronous throw from the fetch function is handled like a faulted task.
                Interlocked.CompareExchange(ref _getValueTask, null, tcs);
                tcs.TrySetResult(oldValue);
            }
            return tcs.Task;
        }

        private void Update(TValue oldValue, TValue newValue)
        {
            _valueTimestamp = _clock.UtcNow;
            _value = newValue;
            // Events are raised on the thread pool so handlers do not block the caller; by the
            // time they run, Value may already hold a later value.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                ValueChanged?.Invoke(this, new ValueChangedEventArgs(oldValue, newValue));
            });
        }
    }
}

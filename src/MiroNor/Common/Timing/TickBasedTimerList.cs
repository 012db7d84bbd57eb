/*
 * Schedules many timers against one tick source. Each timeout is turned into an absolute tick
 * number, and the timers are kept in a sorted map from that tick to the set of timers due then.
 * Each TicksChanged event removes every leading entry whose tick has been reached and runs those
 * timers' callbacks after releasing the lock. Rescheduling a timer first removes its old entry,
 * and a timeout that is already due fires synchronously inside Change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Common.Timing
{
    /// <summary>
    /// Describes a shared set of timeouts for a given "tick source", allowing for tick-based
    /// timer frequency.
    /// </summary>
    public sealed class TickBasedTimerList
    {
        private readonly ITickSource _tickSource;
        /// <summary>
        /// Keyed by due tick in ascending uint order; each set holds the timers due at that tick.
        /// </summary>
        private readonly SortedList<uint, HashSet<TickBasedTimer>> _tickRegistrations;
        private readonly IClock _clock;
        /// <summary>
        /// The tick at which timers were last taken from the list, or the starting tick. It is the
        /// reference point for the wrap-safe comparison.
        /// </summary>
        private uint _lastTick;

        public TickBasedTimerList(ITickSource tickSource, IClock clock = null)
        {
            _tickSource = tickSource;
            _clock = clock ?? Clock.Default;
            _tickRegistrations = new SortedList<uint, HashSet<TickBasedTimer>>();
            _lastTick = _tickSource.Ticks;
            _tickSource.TicksChanged += OnTicksChanged;
        }

        public ITimer CreateTimer(Action onElapsed)
        {
            return new TickBasedTimer(this, onElapsed);
        }

        private void OnTicksChanged(object sender, EventArgs eventArgs)
        {
            var queue = new List<TickBasedTimer>();
            lock (_tickRegistrations)
            {
                while (_tickRegistrations.Count > 0)
                {
                    // The tick is read again on each pass, so entries reached during the loop are
                    // included.
                    var ticks = _tickSource.Ticks;
                    var timeout = _tickRegistrations.First();
                    if (!IsElapsed(timeout.Key, ticks))
                        break;
                    // Timers are only collected here and raised after the lock is released, so a
                    // callback that reschedules or disposes a timer does not run while holding the
                    // list lock.
                    queue.AddRange(timeout.Value);
                    _tickRegistrations.RemoveAt(0);
                    _lastTick = ticks;
                }
            }
            foreach (var q in queue)
                q.RaiseElapsed();
        }

        private bool IsElapsed(TickBasedTimer tickBasedTimer, uint currTicks)
        {
            if (tickBasedTimer.ElapsesAtTick == null)
                return false;

            return IsElapsed(tickBasedTimer.ElapsesAtTick.Value, currTicks);
        }

        private bool IsElapsed(uint elapsesAt, uint currTicks)
        {
            // A tick counts as elapsed when it equals the current tick, or when it lies before the
            // current tick measured from the last processed tick. Example: with last 4294967290,
            // current 5 after a wrap and due 2, 2-4294967290 = 8 is less than 5-4294967290 = 11,
            // so the tick is elapsed.
            return elapsesAt == currTicks || TickSource.TicksLessThan(elapsesAt, currTicks, _lastTick);
        }

        private void RemoveTimer(TickBasedTimer tickBasedTimer)
        {
            // A timer with no due tick is not registered, so there is nothing to remove.
            if (tickBasedTimer.ElapsesAtTick == null)
                return;

            lock (_tickRegistrations)
            {
                HashSet<TickBasedTimer> hashSet;
                if (!_tickRegistrations.TryGetValue(tickBasedTimer.ElapsesAtTick.Value, out hashSet))
                    return;

                hashSet.Remove(tickBasedTimer);
                // Empty sets are dropped, so every remaining key has at least one timer to raise.
                if (!hashSet.Any())
                    _tickRegistrations.Remove(tickBasedTimer.ElapsesAtTick.Value);
            }
        }

        private void UpdateTimer(TickBasedTimer tickBasedTimer, TimeSpan dueTimeout)
        {
            RemoveTimer(tickBasedTimer);

            if (dueTimeout == System.Threading.Timeout.InfiniteTimeSpan)
            {
                tickBasedTimer.ElapsesAtTick = null;
                return;
            }

            // Negative spans count as zero, and the division truncates. Example: 2.5 ms with 1 ms
            // ticks gives 2 ticks.
            var adjustmentTicks = (uint)(Math.Max(0L, dueTimeout.Ticks) / _tickSource.TickDuration.Ticks);
            // Limits the lead to int.MaxValue ticks, which is about 24.8 days at 1 ms per tick.
            if (adjustmentTicks > int.MaxValue)
                throw new InvalidOperationException("Cannot schedule timers more than int.Max ticks in the future");

            var elapsesAt = _tickSource.Ticks + adjustmentTicks;

            // A zero-tick timeout fires synchronously on the calling thread and leaves the timer
            // unregistered.
            if (IsElapsed(elapsesAt, _tickSource.Ticks))
            {
                tickBasedTimer.ElapsesAtTick = null;
                tickBasedTimer.RaiseElapsed();
                return;
            }

            // The due tick is stored before registering, so RemoveTimer can later find the entry
            // by it.
            tickBasedTimer.ElapsesAtTick = elapsesAt;
            lock (_tickRegistrations)
            {
                HashSet<TickBasedTimer> hashSet;
                if (_tickRegistrations.TryGetValue(elapsesAt, out hashSet))
                    hashSet.Add(tickBasedTimer);
                else
                    _tickRegistrations.Add(elapsesAt, new HashSet<TickBasedTimer> {tickBasedTimer});
            }
        }

        private sealed class TickBasedTimer : ITimer
        {
            private readonly TickBasedTimerList _timerList;
            private readonly Action _onElapsed;

            /// <summary>
            /// Holds the due tick while the timer is registered. It is null when the timer was
            /// never armed, is stopped, or fired inside Change.
            /// </summary>
            internal uint? ElapsesAtTick { get; set; }

            internal TickBasedTimer(TickBasedTimerList timerList, Action onElapsed)
            {
                _timerList = timerList;
                _onElapsed = onElapsed;
                ElapsesAtTick = null;
            }

            public void Dispose()
            {
                _timerList.RemoveTimer(this);
                ElapsesAtTick = null;
            }

            public void Change(TimeSpan dueTimeout)
            {
                _timerList.UpdateTimer(this, dueTimeout);
            }

            public void Change(DateTime dueTime)
            {
                // Uses the list's clock to get the remaining span. A past time gives a negative
                // span, which becomes zero ticks and fires at once.
                var dueTimeout = dueTime.ToUniversalTime() - _timerList._clock.UtcNow;
                Change(dueTimeout);
            }

            public void RaiseElapsed()
            {
                _onElapsed();
            }
        }
    }
}

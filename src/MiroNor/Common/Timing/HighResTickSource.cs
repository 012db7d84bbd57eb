/*
 * Turns Stopwatch timestamps into coarser ticks by dividing them by a fixed divisor, from which
 * tick count, tick duration and frequency all follow. TicksChanged subscribers are served by a
 * timer made on the first subscription and disposed when the last one leaves. Each firing raises
 * the event, then re-arms the timer.
 */
using System;
using System.Diagnostics;

namespace MiroNor.Common.Timing
{
    public sealed class HighResTickSource : ITickSource
    {
        // Stopwatch ticks per own tick: a tick must last at least one TimeSpan tick (Stopwatch.Frequency is 1e9 on Linux)
        private static readonly long Divisor = Math.Max(1, Stopwatch.Frequency / TimeSpan.TicksPerSecond);

        private readonly TimeSpan _tickDuration;
        private readonly long _divisor = Divisor;

        private ITimer _ticksChangedTimer;

        public HighResTickSource(int ticksChangedUpdateInterval = 10)
        {
            TicksChangedUpdateInterval = TimeSpan.FromMilliseconds(ticksChangedUpdateInterval);
            // At 1e9 Stopwatch ticks per second, Divisor is 100, so the duration is 1e7 * 100 /
            // 1e9 = one TimeSpan tick.
            _tickDuration= TimeSpan.FromTicks(TimeSpan.TicksPerSecond * Divisor / Stopwatch.Frequency);
        }

        public HighResTickSource(TimeSpan tickDuration, int ticksChangedUpdateInterval = 10)
        {
            TicksChangedUpdateInterval = TimeSpan.FromMilliseconds(ticksChangedUpdateInterval);
            // Converts the requested duration into Stopwatch ticks: 1 ms (10000 TimeSpan ticks) at
            // 1e9 gives 10000 * 1e9 / 1e7 = 1,000,000. The minimum of 1 keeps the divisions below
            // valid for tiny durations.
            _divisor = Math.Max(1, tickDuration.Ticks * Stopwatch.Frequency / TimeSpan.TicksPerSecond);
            _tickDuration = tickDuration;
        }

        public TimeSpan TicksChangedUpdateInterval { get; private set; }

        public TimeSpan TickDuration
        {
            get { return _tickDuration; }
        }

        public uint Frequency
        {
            // With the 1 ms example above this is 1e9 / 1e6 = 1000 ticks per second.
            get { return (uint)(Stopwatch.Frequency / _divisor); }
        }

        public uint Ticks
        {
            // The uint cast keeps only the low 32 bits, so the count wraps once the quotient grows
            // past uint range.
            get { return (uint) (Stopwatch.GetTimestamp() / _divisor); }
        }

        private event EventHandler InternalTicksChanged;
        
        public event EventHandler TicksChanged
        {
            add
            {
                InternalTicksChanged += value;
                if (_ticksChangedTimer == null)
                    _ticksChangedTimer = Clock.CreateTimer(Clock.Default, RaiseTicksChanged, TicksChangedUpdateInterval);
            }
            remove
            {
                InternalTicksChanged -= value;
                if (InternalTicksChanged == null && _ticksChangedTimer != null)
                {
                    _ticksChangedTimer.Dispose();
                    _ticksChangedTimer = null;
                }
            }
        }

        private void RaiseTicksChanged()
        {
            var handler = InternalTicksChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
                // The timer is read only after the handlers have run, since a handler may
                // unsubscribe and dispose it.
                var timer = _ticksChangedTimer;
                if (timer != null)
                    timer.Change(TicksChangedUpdateInterval);
            }
        }
    }
}

/*
 * Supplies ticks from Environment.TickCount at one tick per millisecond. TicksChanged is raised
 * from a timer on the default clock, which exists only while handlers are subscribed and is
 * re-armed after each raise.
 */
using System;

namespace MiroNor.Common.Timing
{
    /// <summary>
    /// A "fallback stub" implementation, not intended to be used by itself.
    /// </summary>
    public sealed class SystemTickSource : ITickSource
    {
        private readonly TimeSpan _tickDuration = TimeSpan.FromMilliseconds(1);
        private ITimer _ticksChangedTimer;

        public SystemTickSource(int ticksChangedUpdateInterval = 10)
        {
            TicksChangedUpdateInterval = TimeSpan.FromMilliseconds(ticksChangedUpdateInterval);
        }

        public TimeSpan TicksChangedUpdateInterval { get; private set; }

        public TimeSpan TickDuration
        {
            get { return _tickDuration; }
        }

        public uint Frequency
        {
            get { return 1000; }
        }

        public uint Ticks
        {
            // TickCount is a signed millisecond count that wraps. Reading it as uint makes it
            // count up continuously through the whole unsigned range before returning to zero.
            get { return unchecked((uint)Environment.TickCount); }
        }

        private event EventHandler InternalTicksChanged;

        public event EventHandler TicksChanged
        {
            add
            {
                InternalTicksChanged += value;
                // The first subscriber creates the timer, and later subscribers reuse it.
                if (_ticksChangedTimer == null)
                    _ticksChangedTimer = Clock.CreateTimer(Clock.Default, RaiseTicksChanged, TicksChangedUpdateInterval);
            }
            remove
            {
                InternalTicksChanged -= value;
                // Once no handlers remain, the timer is disposed and cleared, so a later
                // subscriber creates a fresh one.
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
                // The timer is read again after the handlers run, because a handler may have
                // unsubscribed and cleared it; it is re-armed only if it still exists.
                var timer = _ticksChangedTimer;
                if (timer != null)
                    timer.Change(TicksChangedUpdateInterval);
            }
        }
    }
}

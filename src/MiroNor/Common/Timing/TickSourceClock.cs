/*
 * Acts as both clock and tick source. UtcNow advances a stored UTC time by the ticks elapsed since
 * the last read. Timers are scheduled on a TickBasedTimerList driven by this object's own ticks
 * and time.
 */
using System;

namespace MiroNor.Common.Timing
{
    public sealed class TickSourceClock : IClock, ITickSource
    {
        private DateTime _offset;
        private uint _ticksAtOffset;

        private readonly ITickSource _tickSource;
        private readonly double _msecPerTick;
        private readonly TickBasedTimerList _timers;

        public TickSourceClock(ITickSource tickSource, IClock clock = null)
        {
            clock = clock ?? Clock.Default;
            _offset = clock.UtcNow; // Pick a time to start from
            _tickSource = tickSource;
            _ticksAtOffset = _tickSource.Ticks;
            _msecPerTick = _tickSource.TickDuration.TotalMilliseconds;
            _timers = new TickBasedTimerList(this, this);
        }

        public DateTime Now
        {
            get { return UtcNow.ToLocalTime(); }
        }

        public DateTime UtcNow
        {
            get
            {
                var ticks = _tickSource.Ticks;
                // Unsigned subtraction gives the right delta across a counter wrap. Example: with
                // last 4294967295 and now 3, the delta is 4, and at 1 ms per tick the time moves 4
                // ms.
                var deltaTicks = ticks - _ticksAtOffset;
                // Each read rebases both the stored time and the tick, so elapsed time accumulates
                // and reading the property changes state.
                _ticksAtOffset = ticks;
                _offset = _offset.AddMilliseconds(deltaTicks * _msecPerTick);
                return _offset;
            }
        }

        public ITimer CreateTimer(Action onTimeout)
        {
            return _timers.CreateTimer(onTimeout);
        }

        
        public TimeSpan TickDuration
        {
            get { return _tickSource.TickDuration; }
        }

        public uint Frequency
        {
            get { return _tickSource.Frequency; }
        }

        public uint Ticks
        {
            get { return _tickSource.Ticks; }
        }

        public event EventHandler TicksChanged
        {
            add { _tickSource.TicksChanged += value; }
            remove { _tickSource.TicksChanged -= value; }
        }
    }
}

/*
 * Tick source for tests. Its count moves only when Increment is called, and each call raises
 * TicksChanged synchronously on the caller's thread.
 */
using System;

namespace MiroNor.Common.Timing
{
    public sealed class TestTickSource : ITickSource
    {
        private readonly TimeSpan _tickDuration;
        private uint _ticks;

        public TestTickSource() : this(TimeSpan.FromMilliseconds(1)) { }

        public TestTickSource(TimeSpan tickDuration)
        {
            _tickDuration = tickDuration;
            _ticks = 0;
        }

        public void Increment(uint ticks = 1)
        {
            // The sum wraps past uint.MaxValue unless checked arithmetic is enabled.
            _ticks += ticks;
            var handler = TicksChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public TimeSpan TickDuration
        {
            get { return _tickDuration; }
        }

        public uint Frequency
        {
            // Gives ticks per second. With the default 1 ms duration this is 10,000,000 / 10,000 =
            // 1000.
            get { return (uint)(TimeSpan.FromSeconds(1).Ticks / _tickDuration.Ticks); }
        }

        public uint Ticks
        {
            get { return _ticks; }
        }

        public event EventHandler TicksChanged;
    }
}

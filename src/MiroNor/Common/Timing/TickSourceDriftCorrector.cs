/*
 * Tick source that subtracts a drift from an inner source. The drift is converted from the drift
 * object's TimeSpan into whole ticks and recomputed whenever the drift changes. The other members
 * pass straight through to the inner source.
 */
using System;

namespace MiroNor.Common.Timing
{
    public sealed class TickSourceDriftCorrector : ITickSource
    {
        private uint _drift;
        private readonly ITickSource _tickSource;
        private readonly IClockDrift _clockDrift;
        private uint _lastTicks;

        public TickSourceDriftCorrector(ITickSource tickSource, IClockDrift drift)
        {
            _tickSource = tickSource;
            _clockDrift = drift;
            // Example: a drift of 5 ms with 1 ms ticks gives 5 ticks.
            _drift = (uint)(_clockDrift.Drift.Ticks / tickSource.TickDuration.Ticks);
            _clockDrift.DriftChanged += OnDriftChanged;
            _lastTicks = _tickSource.Ticks;
        }

        private void OnDriftChanged(object sender, EventArgs e)
        {
            _drift = (uint)(_clockDrift.Drift.Ticks / _tickSource.TickDuration.Ticks);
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
            get
            {
                var ticks = _tickSource.Ticks - _drift;

                // Ensure monotonically increasing (just in case we drifted too far???)
                if (TickSource.TicksLessThan(ticks, _lastTicks, _lastTicks - 100000))
                    return _lastTicks;

                // Reached only when the new value does not fall within the 100000 ticks before the
                // last returned one. Otherwise the last value is returned and not replaced, so
                // small backward steps never show.
                _lastTicks = ticks;
                return ticks;
            }
        }

        public event EventHandler TicksChanged
        {
            add { _tickSource.TicksChanged += value; }
            remove { _tickSource.TicksChanged -= value; }
        }
    }
}

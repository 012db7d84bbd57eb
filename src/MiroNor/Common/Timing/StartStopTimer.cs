/*
 * Wraps a System.Threading.Timer that is created stopped and can be switched on and off. When
 * running, it fires the action first after the due time and then every period. IsRunning records
 * which state was last requested.
 */
using System;
using System.Threading;

namespace MiroNor.Common.Timing
{
    public sealed class StartStopTimer : IDisposable
    {
        private readonly Timer _timer;
        private readonly TimeSpan _dueTime;
        private readonly TimeSpan _period;

        private volatile bool _isRunning;

        public StartStopTimer(Action action, TimeSpan period)
            : this(action, period, period) { }

        public StartStopTimer(Action action, TimeSpan dueTime, TimeSpan period)
        {
            _timer = new Timer(o => action());
            _dueTime = dueTime;
            _period = period;
            IsRunning = false;
        }

        public bool IsRunning
        {
            get { return _isRunning; }
            private set { _isRunning = value; }
        }

        public void Start()
        {
            // Start does nothing while the timer is running, so the current schedule is kept;
            // ReStart resets the schedule in every case.
            if (IsRunning)
                return;

            _timer.Change(_dueTime, _period);
            IsRunning = true;
        }

        public void ReStart()
        {
            _timer.Change(_dueTime, _period);
            IsRunning = true;
        }

        public void Stop()
        {           
            // Passing minus one for both arguments disables the timer.
            _timer.Change(-1, -1);
            IsRunning = false;
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}

/*
 * A counting wait handle. Each Set banks one permit and pulses one waiter, and each WaitOne spends
 * a permit, blocking on the monitor when none is left until a Set or the timeout arrives. While
 * threads wait, _count is negative, one below zero for each waiter. Dispose wakes every waiter,
 * and they then return false.
 */
using System;
using System.Threading;

namespace MiroNor.Common
{
    public sealed class CountingAutoResetEvent : IDisposable
    {
        private readonly object _lock = new object();
        private int _count;
        private volatile bool _isDisposed;

        public void Set()
        {
            lock (_lock)
            {
                ++_count;
                Monitor.Pulse(_lock);
            }
        }

        public bool WaitOne()
        {
            return WaitOne(TimeSpanTimeout.Infinite);
        }

        public bool WaitOne(TimeSpan timeout)
        {
            lock (_lock)
            {
                if (IsDisposed)
                    return false;

                --_count;

                if (_count >= 0)
                    return true;

                if (Monitor.Wait(_lock, timeout))
                    return !IsDisposed;

                // Timed out: undo this waiter's decrement so it no longer counts against later
                // Sets.
                ++_count;
            }

            return false;
        }

        public bool IsDisposed { get { return _isDisposed; } }

        public void Dispose()
        {
            _isDisposed = true;

            lock (_lock)
            {
                Monitor.PulseAll(_lock);
            }
        }
    }
}

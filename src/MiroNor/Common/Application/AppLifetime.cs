/*
 * Raises the app lifetime events to their subscribers. Only AppIsStarted and AppIsStopped also
 * change state: an int flag that is set and cleared with Interlocked and read atomically through
 * IsStarted. Every raise goes through RaiseEvent, so the caller never sees a subscriber's
 * exception.
 */
using System;
using System.Threading;

namespace MiroNor.Common.Application
{
    internal sealed class AppLifetime : IAppLifetime, ICanTriggerAppLifetime
    {
        private int _isStarted;
        
        /// <summary>
        /// Compare-exchanging 0 with 0 never changes the flag, so this is only an atomic read of
        /// it.
        /// </summary>
        public bool IsStarted => Interlocked.CompareExchange(ref _isStarted, 0, 0) == 1;

        public event Action Initializing;
        public event Action Initialized;

        public event Action Paused;
        public event Action Resumed;

        public event Action Activated;
        public event Action Deactivated;

        public event Action Started;
        public event Action Stopped;

        public event Action Finishing;
        public event Action Finished;

        public void AppIsInitialized()
        {
            RaiseEvent(Initialized);
        }

        public void AppIsInitializing()
        {
            RaiseEvent(Initializing);
        }

        public void AppIsPaused()
        {
            RaiseEvent(Paused);
        }

        public void AppIsResumed()
        {
            RaiseEvent(Resumed);
        }

        public void AppIsActivated()
        {
            RaiseEvent(Activated);
        }

        public void AppIsDeactivated()
        {
            RaiseEvent(Deactivated);
        }

        public void AppIsStarted()
        {
            Interlocked.Exchange(ref _isStarted, 1);
            
            RaiseEvent(Started);
        }

        public void AppIsStopped()
        {
            Interlocked.Exchange(ref _isStarted, 0);
            
            RaiseEvent(Stopped);
        }

        public void AppIsFinishing()
        {
            RaiseEvent(Finishing);
        }

        public void AppIsFinished()
        {
            RaiseEvent(Finished);
        }
        
        /// <summary>
        /// Exceptions are swallowed. A throwing subscriber stops the later subscribers of the same
        /// multicast event, but the caller carries on.
        /// </summary>
        private void RaiseEvent(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch
            {
                // ignored
            }
        }
    }
}

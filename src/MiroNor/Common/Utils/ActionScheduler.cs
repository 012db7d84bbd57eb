/*
 * Runs actions at given UTC times using a single timer from the supplied clock. Pending actions
 * are kept in a list sorted by time, and actions for the identical instant are grouped together.
 * The timer is aimed at the earliest entry. Each timer callback runs at most one due group outside
 * the lock, then re-arms the timer for the next group.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;
using MiroNor.Common.Exceptions;
using MiroNor.Common.Extensions;
using MiroNor.Common.Timing;

namespace MiroNor.Common.Utils
{
    public sealed class ActionScheduler : IDisposable
    {
        private readonly IClock _clock;
        private readonly SortedList<DateTime, List<Action>> _scheduledActions = new SortedList<DateTime, List<Action>>();
        private readonly ITimer _timer;

        public ActionScheduler() : this(new SystemClock())
        {
        }

        public ActionScheduler(IClock clock)
        {
            _clock = clock ?? throw new ArgumentNullException("clock");
            _timer = _clock.CreateTimer(OnTimerCallback);
        }

        public event EventHandler<UnobservedExceptionEventArgs> OnException;

        public void Schedule(TimeSpan timeout, Action action)
        {
            Schedule(_clock.UtcNow + timeout, action);
        }

        public void Schedule(DateTime time, Action action)
        {
            // Keys are normalised to UTC so local and UTC inputs sort together; ToUniversalTime
            // treats a time of Unspecified kind as local.
            time = time.ToUniversalTime();
            lock (_scheduledActions)
            {
                // Times must match to the tick to share a group; actions in a group run in the
                // order they were added.
                if (_scheduledActions.ContainsKey(time))
                {
                    _scheduledActions[time].Add(action);
                    return;
                }

                _scheduledActions.Add(time, new List<Action> { action });

                // The timer only needs moving when the new entry becomes the earliest; a later
                // entry is picked up when the timer re-arms after the earlier ones run.
                if (_scheduledActions.Keys[0] == time)
                {
                    ResetTimer();
                }
            }
        }

        public void Reset()
        {
            lock (_scheduledActions)
            {
                _timer.Change(TimeSpanTimeout.Infinite);
                _scheduledActions.Clear();
            }
        }

        public void Reset([NotNull] IEnumerable<Tuple<TimeSpan, Action>> newSchedule)
        {
            lock (_scheduledActions)
            {
                _timer.Change(TimeSpanTimeout.Infinite);
                _scheduledActions.Clear();
                // Schedule takes the same lock again, which the re-entrant lock allows on this
                // thread; holding it keeps the new schedule from mixing with concurrent calls.
                newSchedule.ForEach(s => Schedule(s.Item1, s.Item2));
            }
        }

        private void OnTimerCallback()
        {
            List<Action> actionsToRun = new List<Action>();
            lock (_scheduledActions)
            {
                if (_scheduledActions.Count == 0)
                {
                    return;
                }
                // If the callback fires before the earliest time, nothing runs and the timer is
                // simply re-armed.
                if (_scheduledActions.Keys[0] - _clock.UtcNow <= TimeSpan.Zero)
                {
                    actionsToRun = _scheduledActions.Values[0];
                    _scheduledActions.RemoveAt(0);
                }

                if (_scheduledActions.Count > 0)
                {
                    ResetTimer();
                }
            }

            // Actions run after the lock is released, so they can schedule or reset without
            // holding up other callers.
            foreach (var action in actionsToRun)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    var args = new UnobservedExceptionEventArgs(ex);
                    OnException?.Invoke(this, args);
                    // A handler must mark the exception observed for the loop to continue.
                    // Otherwise the exception is rethrown from the timer callback and the
                    // remaining actions of this group do not run.
                    if (!args.IsObserved)
                    {
                        throw;
                    }
                }
            }
        }

        private void ResetTimer()
        {
            var firstScheduledAction = _scheduledActions.Keys[0];
            _timer.Change(firstScheduledAction);
        }

        public void Dispose()
        {
            _scheduledActions.Clear();
            _timer.Dispose();
        }
    }
}

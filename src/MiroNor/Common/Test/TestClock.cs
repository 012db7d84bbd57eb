/*
 * Supplies a manually driven clock for tests: time starts at a fixed default or a given instant
 * and moves only when FastForward or JumpForward is called. Timers created here register
 * themselves while they wait, and every change of UtcNow raises UtcNowChanged, which each timer
 * handles by firing once its due time is reached. FastForward advances in steps to each waiting
 * timer's due time, so timers fire in due order and can reschedule before later ones fire, whereas
 * JumpForward moves in one step, so every due timer fires on that single change.
 */
using System;
using System.Linq;
using MiroNor.Common.Collections;
using MiroNor.Common.Extensions;
using MiroNor.Common.Timing;

namespace MiroNor.Common.Test
{
	public sealed class TestClock : IClock
	{
		public static readonly DateTime DefaultNow = new DateTime(2010, 3, 23, 0, 0, 0, DateTimeKind.Utc);
		private DateTime _utcNow;

		private readonly ConcurrentHashSet<TestTimer> _timers = new ConcurrentHashSet<TestTimer>();
		
		public TestClock()
		{
			_utcNow = DefaultNow;
		}

		public TestClock(DateTime now)
		{
			// Stored as UTC so that comparisons with timer due times, which are also kept in UTC,
			// line up.
			_utcNow = now.ToUniversalTime();
		}

		public DateTime Now => UtcNow.ToLocalTime();

		public DateTime UtcNow
		{
			get { return _utcNow; }

			private set
			{
				_utcNow = value;
				RaiseUtcNowChanged(value);
			}

		}

		public event Action<DateTime> UtcNowChanged;

		public void RaiseUtcNowChanged(DateTime utcNow)
		{
			UtcNowChanged.Raise(utcNow);
		}

		public event Action<TestTimer> OnTimerScheduled;

		public event Action<TestTimer> OnTimerUnscheduled;

		public event Action<TestTimer> OnTimerCreated; 

		public void FastForward(DateTime newTime)
		{
			newTime = newTime.ToUniversalTime();
			var increment = newTime - UtcNow;
			if (increment < TimeSpan.Zero)
				throw new ArgumentOutOfRangeException(nameof(newTime), "Can't fast forward into history.");

			FastForward(increment);
		}

		public void FastForward(TimeSpan increment)
		{
			// Each pass finds the nearest waiting timer; for example, with 10 s to advance and a
			// timer due in 4 s, time moves 4 s, which fires that timer, and the loop then looks
			// again with 6 s left.
			while (true)
			{
				// Nothing to increment
				if (increment == TimeSpan.Zero)
				{
					return;
				}

				// Cannot increment negative time
				if (increment < TimeSpan.Zero)
				{
					throw new ArgumentOutOfRangeException(nameof(increment), "Can't fast forward backwards in time.");
				}

				var timer = NextTimer();

				// No timer after current time, just jump forward
				if (timer == null || increment < timer.RemainingTimeout)
				{
					UtcNow += increment;
					return;
				}

				// Jump to timer
				var remaining = timer.RemainingTimeout;
				UtcNow += remaining;
				increment -= remaining;
			}
		}


		public void JumpForward(DateTime newTime)
		{
			newTime = newTime.ToUniversalTime();
			var increment = newTime - UtcNow;
			if (increment < TimeSpan.Zero)
				throw new ArgumentOutOfRangeException(nameof(newTime), "Can't jump forward into history.");

			JumpForward(increment);
		}

		public void JumpForward(TimeSpan increment)
		{
			// Nothing to increment
			if (increment == TimeSpan.Zero)
			{
				return;
			}

			// Cannot increment negative time
			if (increment < TimeSpan.Zero)
			{
				throw new ArgumentOutOfRangeException(nameof(increment), "Can't jump forward backwards in time.");
			}

			UtcNow += increment;
		}

		public TestTimer CreateTimer(Action onTimeout)
		{
			if (onTimeout == null) throw new ArgumentNullException(nameof(onTimeout));
			var timer = new TestTimer(this, onTimeout);
			OnTimerCreated?.Invoke(timer);
			return timer;
		}

		public TestTimer CreateTimer(Action onTimeout, TimeSpan timeSpan)
		{
			var timer = CreateTimer(onTimeout);
			timer.Change(timeSpan);
			return timer;
		}

		public TestTimer CreateTimer(Action onTimeout, DateTime dateTime)
		{
			var timer = CreateTimer(onTimeout);
			timer.Change(dateTime);
			return timer;
		}

		private TestTimer NextTimer()
		{
			TestTimer nextTimer = null;
			foreach (var timer in _timers.Where(t => t.IsWaiting))
			{
				if (nextTimer == null || timer.RemainingTimeout < nextTimer.RemainingTimeout)
				{
					nextTimer = timer;
				}
			}

			return nextTimer;
		}

		/// <summary>
		/// Through the interface a new timer starts disabled, since the timer treats
		/// TimeSpan.MaxValue as never due.
		/// </summary>
		ITimer IClock.CreateTimer(Action onTimeout) => CreateTimer(onTimeout, TimeSpan.MaxValue);

		internal void AddTimer(TestTimer timer)
		{
			_timers.Add(timer);
			OnTimerScheduled?.Invoke(timer);
		}

		internal void RemoveTimer(TestTimer timer)
		{
			_timers.Remove(timer);
			OnTimerUnscheduled?.Invoke(timer);
		}
	}
}

/*
 * Models a one-shot timer on a TestClock: Change stores a UTC due time and registers the timer
 * with the clock, while a maximum or infinite value, or Dispose, clears it and unregisters it. The
 * timer listens to every clock change and, once the clock reaches the due time, disables itself
 * before invoking the callback, so the callback may reschedule it.
 */
using System;
using MiroNor.Common.Timing;
using Timeout = System.Threading.Timeout;

namespace MiroNor.Common.Test
{
	/// <summary>
	/// A timer that can be fast-forwarded by a <see cref="TestClock"/>.
	/// </summary>
	public sealed class TestTimer : ITimer, IDisposable
	{
        private readonly Action _onTimeout;
		private readonly TestClock _clock;
		
		public TestTimer(TestClock clock, Action onTimeout)
		{
            _onTimeout = onTimeout ?? throw new ArgumentNullException(nameof(onTimeout));
			_clock = clock ?? throw new ArgumentNullException(nameof(clock));
			_clock.UtcNowChanged += OnUtcNowChanged;
		}

		public DateTime? DueTime { get; private set; }

		public bool IsWaiting => DueTime.HasValue;

		public event Action<DateTime?> ChangeCalled;

		public TimeSpan RemainingTimeout
		{
			get
			{
				var dueTime = DueTime;
				if (dueTime == null)
				{
					return Timeout.InfiniteTimeSpan;
				}

				dueTime = DueTime;
				var now = _clock.UtcNow;
				// A due time already in the past reports zero rather than a negative span.
				if (dueTime < now)
				{
					return TimeSpan.Zero;
				}

				dueTime = DueTime;
				return dueTime.GetValueOrDefault() - _clock.UtcNow;
			}
		}
		
		public void Change(DateTime dueTime)
		{
			if (dueTime == DateTime.MaxValue)
			{
				Disable();
			}
			else
			{
				DueTime = dueTime.ToUniversalTime();
				_clock.AddTimer(this);
			}
			ChangeCalled?.Invoke(DueTime);
		}

		public void Change(TimeSpan dueTimeout)
		{
			if (dueTimeout == Timeout.InfiniteTimeSpan || dueTimeout == TimeSpan.MaxValue)
			{
				Disable();
			}
			else
			{
				// A relative timeout is measured from the clock's current time, so a 5 s timeout
				// becomes due at now plus 5 s.
				DueTime = _clock.UtcNow + dueTimeout;
				_clock.AddTimer(this);
			}
			ChangeCalled?.Invoke(DueTime);
		}

		private void OnUtcNowChanged(DateTime utcNow)
		{
			if (DueTime <= utcNow)
			{
				Disable();
                _onTimeout();
			}
		}

		private void Disable()
		{
			DueTime = null;
			_clock.RemoveTimer(this);
		}

		public void Dispose()
		{
			Disable();
		}
	}
}

/*
 * Gives local and UTC time from DateTime, and creates AndroidTimer instances bound to the context
 * passed at construction, so timers fire through the system alarm service.
 */
using Android.Content;
using MiroNor.Common.Timing;
using System;

namespace MiroNor.Common.Droid.Timing
{
    public class AndroidClock : IClock
    {
        private readonly Context _context;

        public AndroidClock(Context context)
        {
            _context = context;
        }

        public DateTime Now => DateTime.Now;

        public DateTime UtcNow => DateTime.UtcNow;

        public ITimer CreateTimer(Action onTimeout)
        {
            return new AndroidTimer(_context, onTimeout);
        }
    }
}

/*
 * A thread-safe boolean that can be set but never cleared. TrySet returns true only when its own
 * exchange found the flag unset, and IsSet reads the int through a compare-exchange that changes
 * nothing.
 */
using System.Threading;

namespace MiroNor.Common
{
    public sealed class Flag
    {
        private const int False = 0;
        private const int True = 1;

        private int _isSet;

        public bool IsSet { get { return Interlocked.CompareExchange(ref _isSet, False, False) == True; } }

        public void Set()
        {
            Interlocked.Exchange(ref _isSet, True);
        }

        public bool TrySet()
        {
            return Interlocked.Exchange(ref _isSet, True) == False;
        }

        [System.CLSCompliant(false)]
        public static implicit operator bool(Flag flag)
        {
            return flag.IsSet;
        }
    }
}

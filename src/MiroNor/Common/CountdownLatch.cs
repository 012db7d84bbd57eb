/*
 * A future that turns ready once Signal has run as many times as the constructor's count. A count
 * of zero or less makes it ready from the start.
 */
using System.Threading;

namespace MiroNor.Common
{
    public sealed class CountdownLatch : FutureBase
    {
        private int _remaining;

        public CountdownLatch(int count)
            : base(count <= 0)
        {
            _remaining = count;
        }

        public void Signal()
        {
            if (Interlocked.Decrement(ref _remaining) == 0)
                SetIsReady();
        }
    }
}

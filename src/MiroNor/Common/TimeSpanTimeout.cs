/*
 * An infinite timeout expressed as a TimeSpan of -1 ms, the value wait methods accept as no limit.
 */
using System;

namespace MiroNor.Common
{
    public static class TimeSpanTimeout
    {
        public static readonly TimeSpan Infinite = TimeSpan.FromMilliseconds(-1);
    }
}

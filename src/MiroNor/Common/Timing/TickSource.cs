using System;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Timing
{
    public static class TickSource
    {
        /// <summary>
        /// The default tick source, based on the current system time.
        /// </summary>
        public static readonly SystemTickSource Default = new SystemTickSource();

        /// <summary>
        /// Safely compare two "+/- ticks" instances.
        /// </summary>
        /// <remarks>
        /// This method should be used when comparing two different
        /// ticks, to properly deal with overflow. This is a safe way to compare like this:
        /// 
        /// <code>
        /// var earlier = Ticks - 15;
        /// if (earlier is TicksLess (Ticks, Ticks - 14))
        /// </code>
        /// </remarks>
        public static bool TicksLessThan(uint ticks, uint compareWith, uint offset)
        {
            return ticks - offset < compareWith - offset;
        }

        /// <summary>
        /// Safely compare two "+/- ticks" instances.
        /// </summary>
        /// <remarks>
        /// This method should be used when comparing two different
        /// ticks, to properly deal with overflow. This is a safe way to compare like this:
        /// 
        /// <code>
        /// var later = Ticks + 15;
        /// if (later is TicksGreater (Ticks, Ticks + 14))
        /// </code>
        /// </remarks>
        public static bool TicksGreaterThan(uint ticks, uint compareWith, uint offset)
        {
            return ticks - offset > compareWith - offset;
        }

        /// <summary>
        /// Adjust this set of ticks for the given amount of seconds.
        /// </summary>
        /// <remarks>
        /// This method properly takes the frequency of the ticks into account.
        /// </remarks>
        public static uint TicksForOffset(this ITickSource @this, uint ticks, TimeSpan offset)
        {
            return ticks + (uint)(offset.TotalSeconds * @this.Frequency);
        }

        public static ITickSource WithFrequency(this ITickSource @this, uint frequency)
        {
            if (frequency == @this.Frequency)
                return @this;

            if (frequency > @this.Frequency)
            {
                if (frequency % @this.Frequency != 0)
                    throw new InvalidOperationException(string.Format("Frequency {0} is not an exact multiple of {1}", frequency, @this.Frequency));
            }
            else if (@this.Frequency % frequency != 0)
                throw new InvalidOperationException(string.Format("Frequency {0} is not an exact multiple of {1}", frequency, @this.Frequency));

            return new FrequencyAdaptedTickSource(@this, (double)frequency / @this.Frequency);
        }

        private class FrequencyAdaptedTickSource : ITickSource
        {
            private readonly ITickSource _wrapped;
            private readonly double _multiplier;

            public FrequencyAdaptedTickSource(ITickSource wrapped, double multiplier)
            {
                _wrapped = wrapped;
                _multiplier = multiplier;
                Frequency = (uint)(wrapped.Frequency * multiplier);
                TickDuration = wrapped.TickDuration.Times(1 / multiplier);
            }

            public TimeSpan TickDuration { get; }

            public uint Frequency { get; }

            public uint Ticks => unchecked((uint) (ulong) (_wrapped.Ticks * _multiplier));

            public event EventHandler TicksChanged
            {
                add { _wrapped.TicksChanged += value; }
                remove { _wrapped.TicksChanged -= value; }
            }
        }
    }
}

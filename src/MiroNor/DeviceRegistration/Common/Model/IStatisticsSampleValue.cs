/*
 * Holds one statistics reading: when it was taken, which kind of statistic it is, and its value as
 * a TypedValue.
 */
using System;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.DeviceRegistration.Common.Model
{
    public interface IStatisticsSampleValue
    {
        DateTime Timestamp { get;  }
        StatisticsSampleType SampleType { get; }
        [NotNull] TypedValue Value { get; }
    }
}

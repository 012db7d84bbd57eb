/*
 * Groups statistics values under one sample timestamp, and each non-null value also carries its
 * own timestamp.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.DeviceRegistration.Common.Model
{
    public interface IStatisticsSample
    {
        DateTime Timestamp { get; }
        [NotNull, ItemNotNull] IEnumerable<IStatisticsSampleValue> Values { get; }
    }
}

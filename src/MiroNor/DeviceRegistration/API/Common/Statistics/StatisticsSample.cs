/*
 * A statistics sample made of several typed values, each with its own time and sample type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MiroNor.DeviceRegistration.Common.Model;

namespace MiroNor.DeviceRegistration.API.Common.Statistics
{
    [DataContract(Namespace = "")]
    public sealed class StatisticsSample : IStatisticsSample
    {
        [DataMember] public DateTime Timestamp { get; set; }

        /// <summary>
        /// The interface view is excluded from serialization, so only the concrete Values list is
        /// written.
        /// </summary>
        [IgnoreDataMember]
        IEnumerable<IStatisticsSampleValue> IStatisticsSample.Values => Values;

        [DataMember] public IEnumerable<StatisticsSampleValue> Values { get; set; } = Enumerable.Empty<StatisticsSampleValue>();
    }
}

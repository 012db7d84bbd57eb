/*
 * One value inside a Statistics.StatisticsSample, carrying its own timestamp and
 * StatisticsSampleType beside the typed value. The sample's interface view exposes it through
 * IStatisticsSampleValue.
 */
using MiroNor.Common.Parameters;
using MiroNor.DeviceRegistration.Common.Model;
using System;
using System.Runtime.Serialization;

namespace MiroNor.DeviceRegistration.API.Common.Statistics
{
    [DataContract(Namespace = "")]
    public sealed class StatisticsSampleValue : IStatisticsSampleValue
    {
        [DataMember] public DateTime Timestamp { get; set; }

        [DataMember] public StatisticsSampleType SampleType { get; set; }

        [DataMember] public TypedValue Value { get; set; }
    }
}

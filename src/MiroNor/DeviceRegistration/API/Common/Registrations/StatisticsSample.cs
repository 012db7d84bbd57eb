/*
 * One statistics sample with a single typed value and two separate times, Timestamp and
 * ValueTimestamp; GetStatisticsSamplesAsync returns these.
 */
using System;
using System.Runtime.Serialization;
using MiroNor.Common.Parameters;

namespace MiroNor.DeviceRegistration.API.Common.Registrations
{
    [DataContract(Namespace = "")]
    public sealed class StatisticsSample
    {
        [DataMember] public DateTime Timestamp { get; set; }

        [DataMember] public DateTime ValueTimestamp { get; set; }

        [DataMember] public TypedValue Value { get; set; }
    }
}

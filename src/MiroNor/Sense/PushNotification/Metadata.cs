/*
 * Holds the server time, expiry time and collapse key of a push message, and DataContract
 * serialization requires all three members when reading.
 */
using MiroNor.Common.PushNotification;
using System;
using System.Runtime.Serialization;

namespace MiroNor.Sense.PushNotification
{
	[DataContract(Namespace = "")]
	public class Metadata : IMetadata
	{
		[DataMember(IsRequired = true)]
		public DateTime ServerTime { get; set; }

		[DataMember(IsRequired = true)]
		public DateTime ExpiryTime { get; set; }

		[DataMember(IsRequired = true)]
		public string CollapseKey { get; set; }
	}
}

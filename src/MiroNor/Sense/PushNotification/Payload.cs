/*
 * Models a push message as a type string plus a data dictionary, with a subclass that adds a
 * notification dictionary.
 */
using MiroNor.Common.Extensions;
using MiroNor.Common.PushNotification;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MiroNor.Sense.PushNotification
{
	[DataContract(Namespace = "")]
	[KnownType(typeof(Metadata))]
	public class Payload : IPayload
	{
		[DataMember(IsRequired = true)]
		public string Type { get; set; }

		/// <summary>
		/// Metadata lives inside Data under a fixed key, which is why KnownType lists Metadata; the
		/// as cast gives null if that entry holds another type.
		/// </summary>
		[IgnoreDataMember]
		public IMetadata Metadata => Data.GetOrAdd("nb.Metadata", _ => new Metadata()) as IMetadata;

		[DataMember(IsRequired = true)]
		public Dictionary<string, object> Data { get; set; } = new Dictionary<string, object>();
	}

	[DataContract(Namespace = "")]
	public class PayloadWithNotification : Payload, IPayloadWithNotification
	{
		[DataMember]
		public Dictionary<string, object> Notification { get; set; } = new Dictionary<string, object>();
	}
}

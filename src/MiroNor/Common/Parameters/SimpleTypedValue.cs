/*
 * Plain data-contract pair of a ValueTypes tag and an untyped value, with no conversion or change
 * notification.
 */
using System.Runtime.Serialization;

namespace MiroNor.Common.Parameters
{
	[DataContract(Namespace = "")]
	public class SimpleTypedValue : ITypedValue, IValueWrapper
	{
		public SimpleTypedValue(ValueTypes type, object value)
		{
			Type = type;
			Value = value;
		}

		[DataMember]
		public ValueTypes Type { get; set; }

		[DataMember]
		public object Value { get; set; }
	}
}

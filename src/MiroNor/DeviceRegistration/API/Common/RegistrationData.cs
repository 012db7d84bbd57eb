/*
 * Carries what a device sends when it registers itself: its identifiers, application key, version,
 * interval, name, platform and parameters. RegisterAsync in the device client sends it.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using MiroNor.Common.Device;

namespace MiroNor.DeviceRegistration.API.Common
{
	[DataContract(Namespace = "")]
	public sealed class RegistrationData
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string DeviceId { get; set; }

		[DataMember]
		public string CompanyId { get; set; }

		[DataMember]
		public string ApplicationKey { get; set; }

		[DataMember]
		public string Version { get; set; }

		[DataMember]
		public TimeSpan Interval { get; set; }

		[DataMember]
		public string DeviceName { get; set; }

		[DataMember]
		public OperatingSystems DevicePlatform { get; set; }

		/// <summary>
		/// Defaults to an empty sequence when the object is built in code rather than deserialized.
		/// </summary>
		[DataMember]
		public System.Collections.Generic.IEnumerable<RegistrationParameter> Parameters { get; set; } = Enumerable.Empty<RegistrationParameter>();
	}
}

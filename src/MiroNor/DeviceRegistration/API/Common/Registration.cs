/*
 * Describes one stored device registration in the shape the registration service returns. It
 * implements the shared model interface, so the same object can be passed to code written against
 * that interface, such as RegistrationFilter. Every member except the explicit interface property
 * is a data member written by DataContractSerializer.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using MiroNor.Common.Annotations;
using MiroNor.Common.Device;
using Common = MiroNor.DeviceRegistration.Common.Model;

namespace MiroNor.DeviceRegistration.API.Common
{
	/// <summary>
	/// With Namespace set to empty, the serialized elements carry no XML namespace, so payloads
	/// must use unqualified element names.
	/// </summary>
	[DataContract(Namespace = "")]
	public sealed class Registration : Common::IRegistration
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public Guid DomainId { get; set; }

		[DataMember(IsRequired = false)]
		public string DomainName { get; set; }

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

		[DataMember]
		public Guid UserId { get; set; }

		[DataMember(IsRequired = false)]
		public string UserName { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public Common::RegistrationStatus Status { get; set; }

		/// <summary>
		/// Starts as an empty sequence when built in code. DataContractSerializer does not run
		/// initializers, so a payload without this member leaves it null, which CanBeNull records.
		/// Readers must check for null before enumerating.
		/// </summary>
		[DataMember(IsRequired = false)]
		[CanBeNull]
		public System.Collections.Generic.IEnumerable<RegistrationParameter2> Parameters { get; set; } = Enumerable.Empty<RegistrationParameter2>();

		/// <summary>
		/// Exposes the same sequence typed as the interface element type. It is ignored for
		/// serialization so the parameters are not written twice.
		/// </summary>
		[IgnoreDataMember]
		System.Collections.Generic.IEnumerable<Common::IRegistrationParameter> Common::IRegistration.Parameters => Parameters;

		[DataMember]
		public DateTime InitialRegistration { get; set; }

		[DataMember]
		public DateTime LifeSign { get; set; }

		[DataMember]
		public DateTime NextRegistration { get; set; }

		[DataMember]
		public DateTime LastRegistration { get; set; }

		[DataMember]
		public DateTime LastUpdate { get; set; }

		[DataMember]
		public Guid InstanceId { get; set; }
	}
}

/*
 * Narrows a sequence of registrations to those matching every criterion that is set, chaining one
 * Where per criterion. The result is lazy and is evaluated only when enumerated. Unset criteria,
 * and string criteria that are empty or whitespace, match everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common;
using MiroNor.Common.Extensions;
using MiroNor.DeviceRegistration.Common.Model;

namespace MiroNor.DeviceRegistration.API.Common
{
	public sealed class RegistrationFilter
	{
		public Maybe<Guid> UserId { get; set; }
		public Maybe<Guid> DomainId { get; set; }
		public Maybe<string> CompanyId { get; set; }
		public Maybe<string> ApplicationKey { get; set; }
		public Maybe<string> Version { get; set; }
		public Maybe<string> DeviceId { get; set; }

		public IEnumerable<TElem> Filter<TElem>(IEnumerable<TElem> registrations) where TElem : IRegistration
		{
			// Keeps registrations whose domain, read as a Huid, is the filter domain or lies below
			// it, so a parent domain also selects its descendants.
			if(DomainId.HasValue)
			{
				registrations =
					registrations
						.Where(r => ((Huid)r.DomainId).IsDescendantOrSelfOf((Huid)DomainId.Value));
			}

			if(UserId.HasValue)
			{
				registrations =
					registrations
						.Where(r => r.UserId == UserId);
			}

			if(ApplicationKey.HasValue
				&& !string.IsNullOrWhiteSpace(ApplicationKey))
			{
				registrations =
					registrations
						.Where(r =>
							string.Equals(
								r.ApplicationKey,
								ApplicationKey,
								System.StringComparison.InvariantCultureIgnoreCase));
			}

			if(CompanyId.HasValue
				&& !string.IsNullOrWhiteSpace(CompanyId))
			{
				registrations =
					registrations
						.Where(r =>
							string.Equals(
								r.CompanyId,
								CompanyId,
								System.StringComparison.InvariantCultureIgnoreCase));
			}

			if(Version.HasValue
				&& !string.IsNullOrWhiteSpace(Version))
			{
				// This is a prefix match: a filter of 2.1 keeps both 2.1 and 2.10.3, and a null
				// Version never matches. Unlike the other string criteria, this comparison is
				// case-sensitive.
				registrations =
					registrations
						.Where(r => r.Version?.StartsWith(Version.Value) ?? false);
			}

			if(DeviceId.HasValue
				&& !string.IsNullOrWhiteSpace(DeviceId))
			{
				registrations =
					registrations
						.Where(r =>
							string.Equals(
								r.DeviceId,
								DeviceId,
								System.StringComparison.InvariantCultureIgnoreCase));
			}

			return registrations;
		}
	}
}

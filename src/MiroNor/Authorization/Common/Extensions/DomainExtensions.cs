/*
 * Returns the domain's Huid only when Huid.Customers is its ancestor or itself; null, Domain.Null
 * and other domains give the fallback, or Huid.Root when none is given.
 */
using MiroNor.Common;
using MiroNor.Common.Extensions;
using MiroNor.Common.Interfaces;

namespace MiroNor.Authorization.Common.Extensions
{
	public static class DomainExtensions
	{
		public static Huid GetSafeDomainId(this IDomain @this, Huid fallback = null)
		{
			fallback = fallback ?? Huid.Root;
			if (@this == null || @this == Domain.Null)
			{
				return fallback;
			}

			if (!Huid.Customers.IsAncestorOrSelfOf(@this.Huid))
			{
				return fallback;
			}

			return @this.Huid;
		}

	}
}

/*
 * Reads the JSON list of enabled authorization providers from backend settings, giving an empty
 * sequence for missing settings and dropping blank entries.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MiroNor.Authorization.Common.Extensions
{
	public static class BackendSettingsExtensions
	{
		public static IEnumerable<string> GetEnabledAuthorizationProviders(this BackendSettings @this)
		{
			if (@this == null || string.IsNullOrWhiteSpace(@this.EnabledAuthorizationProviders))
			{
				return Enumerable.Empty<string>();
			}

			// Malformed JSON is swallowed and treated as no providers enabled.
			try
			{
				return
					JsonConvert.DeserializeObject<IEnumerable<string>>(@this.EnabledAuthorizationProviders)
						.Where(p => !string.IsNullOrWhiteSpace(p));
			}
			catch
			{
				// ignored
				return Enumerable.Empty<string>();
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MiroNor.Authorization.Common.Resources;
using MiroNor.Common;
using MiroNor.Common.Extensions;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Text;

namespace MiroNor.Authorization.Common.Helpers
{
	/// <summary>
	///     Provide unify password validation across porals.
	/// </summary>
	public static class PasswordRegexHelper
	{
		/// <summary>
		/// Check if given password is match the regex pattern.
		/// </summary>
		public static bool IsMatch(string password, string regexPattern)
		{
			// Throws on a null password or an invalid pattern instead of returning false.
			return Regex.IsMatch(password, regexPattern);
		}

		/// <summary>
		/// Returns closest password validation regex and violation message for domain.
		/// </summary>
		public static (string Regex, MultiLingualText Message) GetPasswordValidationRegexAndTextForDomain(Huid domain, Func<Guid, BackendSettings> backendSettingsFunc, IEnumerable<Huid> domains)
		{
			// Walks from the domain up through its closest parents until one defines a non-blank
			// regex; the message always comes from that same level.
			do
			{
				var settings = backendSettingsFunc(domain);
				if (!string.IsNullOrWhiteSpace(settings.PasswordValidationRegex))
				{
					return (settings.PasswordValidationRegex, settings.PasswordValidationText);
				}
				domain = domain.GetClosestParent(domains);
			}
			while (domain != null);
			// Reached only when no level of the chain defines a regex.
			throw new ArgumentException(Strings.Error_MandatoryPasswordValidationIsNotDefined);
		}
	}
}

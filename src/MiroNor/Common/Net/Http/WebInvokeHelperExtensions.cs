/*
 * String helpers for building request URIs: they append and prepend path segments and fill {name}
 * placeholders from an argument dictionary. SubstituteTemplates also reports which arguments no
 * placeholder used, and then percent-escapes query values through EscapeQueryParameters.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;

namespace MiroNor.Common.Net.Http
{
	internal static class WebInvokeHelperExtensions
	{
		public static string AppendSlashIfNeeded(this string @this)
		{
			if (!(@this?.Length > 0))
				return @this;
			return @this[@this.Length - 1] == '/' ? @this : @this + "/";
		}

		public static void SubstituteTemplates([NotNull] this string template,
			IDictionary<string, object> arguments, out string result, out IReadOnlyDictionary<string, object> unusedArguments)
		{
			// Without placeholders the template is returned as-is, query escaping is skipped, and
			// every argument counts as unused.
			if (template.IndexOf('{') == -1)
			{
				result = template;
				unusedArguments = DictionaryExtensions.AsReadOnly(arguments);
				return;
			}

			var remainingArguments = arguments.Clone();
			// A placeholder with no matching argument becomes an empty string; a DateTime is
			// written in round-trip "O" format and a null value as empty.
			result = Regex.Replace(template, @"{(?<argName>[^}]+)}", m =>
			{
				string argName = m.Groups["argName"].Value;
				if (arguments.TryGetValue(argName, out object argValue))
				{
					remainingArguments.Remove(argName);
					return argValue switch
					{
						DateTime dt => dt.ToString("O"),
						_ => argValue?.ToString() ?? String.Empty
					};
				}

				return String.Empty;
			});
			unusedArguments = remainingArguments;

			// Escaping runs after substitution, e.g. "items/{id}?q={term}" with id 5 and term "a
			// b" gives "items/5?q=a%20b".
			result = EscapeQueryParameters(result);
		}

		[Obsolete("Use the VersionAttribute.GetValue instead")]
		public static string PrependVersion(this string relativeUri, MethodInfo method)
		{
			var version = method.GetCustomAttributes<VersionAttribute>()
				.OrderByDescending(va => va.Version).FirstOrDefault();
			version = method.DeclaringType?.GetCustomAttributes<VersionAttribute>()
					.OrderByDescending(va => va.Version).FirstOrDefault();
			if (version is null)
				return relativeUri;

			// Only Major and Minor are used, e.g. version 2.1 and "orders" give "2.1/orders".
			return $"{version.Version.Major}.{version.Version.Minor}/{relativeUri}";
		}

		[Obsolete("Use the VersionAttribute.GetValue instead")]
		public static string PrependRoutePrefix(this string relativeUri, MethodInfo method)
		{
			var router = method.DeclaringType?.GetCustomAttributes<RouteHintAttribute>().FirstOrDefault();
			if (router is null)
				return relativeUri;

			return $"{router.Route}/{relativeUri}";
		}

		[NotNull]
		public static string PrependUri(this string relativeUri, [CanBeNull] string prepend)
		{
			if (String.IsNullOrWhiteSpace(prepend)) return relativeUri;
			// Outer slashes are trimmed, so "/api/" and "x" give "api/x"; a prefix made only of
			// slashes leaves the URI unchanged.
			prepend = prepend.Trim('/');
			if (String.IsNullOrWhiteSpace(prepend)) return relativeUri;
			return $"{prepend}/{relativeUri}";
		}

		private const string SubstituteQueryParameterNameRegexGroup = "name";
		private const string SubstituteQueryParameterValueRegexGroup = "value";

		/// <summary>
		/// Matches each "?name=value" or "&amp;name=value" pair; names allow word characters and
		/// dots, and values stop at the next ? or &amp;.
		/// </summary>
		private static readonly string SubstituteQueryParametersRegex =
			$@"[?&](?<{SubstituteQueryParameterNameRegexGroup}>[\w\.]+)=(?<{SubstituteQueryParameterValueRegexGroup}>[^?&]+)";

		private static string EscapeQueryParameters(string url)
		{
			string result = url;
			int indexOf = url.IndexOf('?');
			if (indexOf > -1)
			{
				string path = url.Substring(0, indexOf);
				string query = url.Substring(indexOf);
				var queryParameters = new List<KeyValuePair<string, string>>();
				foreach (Match parameterMatch in Regex.Matches(query, SubstituteQueryParametersRegex))
				{
					queryParameters.Add(new KeyValuePair<string, string>(parameterMatch.Groups[SubstituteQueryParameterNameRegexGroup].Value,
						Uri.EscapeDataString(
							parameterMatch.Groups[SubstituteQueryParameterValueRegexGroup].Value)));
				}

				// The rebuilt query holds only the matched pairs, so a pair with an empty value or
				// with other characters in its name is left out.
				result = path + "?" + String.Join("&", queryParameters.Select(kvp => kvp.Key + "=" + kvp.Value));
			}

			return result;
		}
	}
}

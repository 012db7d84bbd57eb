/*
 * Policy helpers. They check a policy's concrete type, parse the JSON strings that hold policy
 * names and policy metadata, and collect the IPoliciesSettings registered in a service locator.
 * Malformed JSON never throws out of the parsers; they return an empty or fallback result instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Policies;
using MiroNor.Common.Collections;
using MiroNor.Common.Dependencies;

namespace MiroNor.Common.Extensions
{
    public static class PolicyExtensions
    {
        public static bool IsImplicitSetPolicy([NotNull] this IPolicy policy)
        {
            if (policy == null)
                throw new ArgumentNullException(nameof(policy));

            return policy is ImplicitSetPolicy;
        }

        public static bool IsNeverSetPolicy([NotNull] this IPolicy policy)
        {
            if (policy == null)
                throw new ArgumentNullException(nameof(policy));

            return policy is NeverSetPolicy;
        }

        /// <summary>
        /// Expects a JSON array of strings. Blank input or invalid JSON gives an empty sequence.
        /// </summary>
        public static IEnumerable<string> GetDeserializedPolicies([NotNull] this string policies)
        {
            if (string.IsNullOrWhiteSpace(policies))
                return Enumerable.Empty<string>();
            try
            {
                return JsonConvert.DeserializeObject<List<string>>(policies);
            }
            catch
            {
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Expects a JSON array whose items are JSON object strings, and merges all their
        /// properties into one dictionary, where later keys overwrite earlier ones. For example,
        /// ["{\"a\":\"1\"}","{\"a\":\"2\",\"b\":\"x\"}"] gives a=2 and b=x. Null input or any parse
        /// error discards partial work and returns a new ReadOnlyDictionary.
        /// </summary>
        public static IReadOnlyDictionary<string, string> GetDeserializedPoliciesMetadata([NotNull] this string policiesMetadata)
        {
            try
            {
                if (policiesMetadata != null)
                {
                    var metadata = new Dictionary<string, string>();
                    JsonConvert.DeserializeObject<List<string>>(policiesMetadata).ForEach(metadataCfg =>
                    {
                        JObject.Parse(metadataCfg).Properties().ForEach(property =>
                        {
                            metadata[property.Name] = property.Value.ToString();
                        });
                    });
                    return metadata;
                }
            }
            catch
            {
            }

            return new ReadOnlyDictionary<string, string>();
        }

        public static IEnumerable<IPoliciesSettings> GetPoliciesSettings(this IServiceLocator locator)
        {
            // Services whose resolved instance is null are skipped.
            return locator.GetServicesOfType<IPoliciesSettings>().Select(s => s.Instance).Where(s => s != null);
        }
    }
}

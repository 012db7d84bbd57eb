/*
 * Drives an IPolicyManager from policy definitions and stored settings. The registration helpers
 * first unregister everything, so the resulting set of registered policies is exactly the ones
 * passed in. Set and Reset merge every non-null IPoliciesSettings into one set of policy names and
 * one metadata dictionary before handing them to the manager. The usual order is to register
 * supported policies first and then apply the configured names, as RegisterAndSet does in one
 * call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Policies;

namespace MiroNor.Common.Extensions
{
    public static class PolicyManagerExtensions
    {
        [NotNull]
        public static async Task RegisterAndSet([NotNull] this IPolicyManager @this, [NotNull] IEnumerable<IPolicy> supported, [NotNull] IEnumerable<string> configured, [NotNull] IReadOnlyDictionary<string, string> metadata)
        {
            if (@this == null)
                throw new ArgumentNullException(nameof(@this));
            if (supported == null)
                throw new ArgumentNullException(nameof(supported));
            if (configured == null)
                throw new ArgumentNullException(nameof(configured));
            if (metadata == null)
                throw new ArgumentNullException(nameof(metadata));

            // Clears earlier registrations so that repeated calls do not leave stale policies
            // behind.
            @this.UnregisterAll();
            foreach (var policy in supported)
            {
                @this.Register(policy);
            }

            // The configured names are applied only after every supported policy is registered.
            await @this.Set(configured, metadata);
        }

        public static void Register([NotNull] this IPolicyManager @this, [NotNull] IEnumerable<IPolicies> policies)
        {
            if (@this == null)
                throw new ArgumentNullException(nameof(@this));
            if (policies == null)
                throw new ArgumentNullException(nameof(policies));

            // Any earlier registrations are cleared, then every policy from each collection is
            // registered in order.
            @this.UnregisterAll();
            foreach (var collection in policies)
            {
                foreach (var policy in collection)
                {
                    @this.Register(policy);
                }
            }
        }

        [NotNull]
        public static Task Set([NotNull] this IPolicyManager @this, [NotNull] IEnumerable<IPoliciesSettings> policiesSettings)
        {
            if (@this == null)
                throw new ArgumentNullException(nameof(@this));
            if (policiesSettings == null)
                throw new ArgumentNullException(nameof(policiesSettings));

            // Names and metadata from all settings are merged before the single Set call.
            policiesSettings.ParsePoliciesSettings(out var policies, out var metadata);
            return @this.Set(policies, metadata);
        }

        [NotNull]
        public static Task Reset([NotNull] this IPolicyManager @this, [NotNull] IEnumerable<IPoliciesSettings> policiesSettings)
        {
            if (@this == null)
                throw new ArgumentNullException(nameof(@this));
            if (policiesSettings == null)
                throw new ArgumentNullException(nameof(policiesSettings));

            policiesSettings.ParsePoliciesSettings(out var policies, out var metadata);
            return @this.Reset(policies, metadata);
        }

        /// <summary>
        /// Name duplicates collapse in the HashSet, and a later settings entry overwrites an
        /// earlier metadata key. For example, settings with ["A","B"] and ["B","C"] give the names
        /// A, B and C. Metadata entries {k:1} then {k:2} give k=2. Invalid JSON in one entry adds
        /// nothing from that entry.
        /// </summary>
        private static void ParsePoliciesSettings(this IEnumerable<IPoliciesSettings> policiesSettings, out HashSet<string> policies, out Dictionary<string, string> metadata)
        {
            policies = new HashSet<string>();
            metadata = new Dictionary<string, string>();
            foreach (var policiesSetting in policiesSettings)
            {
                // Null entries in the sequence are skipped, not treated as an error.
                if (policiesSetting == null)
                    continue;
                foreach (string policyItem in policiesSetting.Policies.GetDeserializedPolicies())
                {
                    policies.Add(policyItem);
                }

                foreach (var policyMetadataItem in policiesSetting.PoliciesMetadata.GetDeserializedPoliciesMetadata())
                {
                    metadata[policyMetadataItem.Key] = policyMetadataItem.Value;
                }
            }
        }

    }
}

/*
 * Keeps registered policies in a locked collection, in registration order, and brings them to a
 * requested state. Set turns on exactly the registered policies named in its list and first resets
 * all the others, in reverse registration order; Reset turns off only the named ones, also in
 * reverse. Both name-based calls filter the registry and pass IPolicy sequences to private
 * overloads, which handle one policy at a time and await each before the next. Unknown names are
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Collections;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;

namespace MiroNor.Common.Application.Policies
{
    public class PolicyManager : IPolicyManager
    {
        private readonly ILogging _logging;

        private readonly PolicyEqualityComparer _policyEqualityComparer = new PolicyEqualityComparer();
        private readonly LockedCollection<IPolicy> _policies = new LockedCollection<IPolicy>();

        public PolicyManager([NotNull] ILogging logging)
        {
            _logging = logging ?? throw new ArgumentNullException(nameof(logging));
        }

        public void Register([NotNull] IPolicy policy)
        {
            if (policy == null)
            {
                throw new ArgumentNullException(nameof(policy));
            }

            // Registration is keyed by name: registering a second policy with an existing name
            // replaces the old one, and the new one goes to the end of the order.
            if (_policies.Contains(policy, _policyEqualityComparer))
            {
                _policies.Remove(_policies.First(p => _policyEqualityComparer.Equals(p, policy)));
            }

            _policies.Add(policy);
        }

        public void Unregister([NotNull] IPolicy policy)
        {
            if (policy == null)
            {
                throw new ArgumentNullException(nameof(policy));
            }

            // Unlike Register, this passes no name comparer.
            _policies.Remove(policy);
        }

        public void UnregisterAll()
        {
            _policies.Clear();
        }

        public async Task Set([NotNull] IEnumerable<string> policies, [NotNull] IReadOnlyDictionary<string, string> metadata)
        {
            if (policies == null)
            {
                throw new ArgumentNullException(nameof(policies));
            }

            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata));
            }

            // Example: with A, B and C registered in that order, Set of B and X sets B, resets C
            // then A, and ignores X.
            IPolicy[] supportedPoliciesToSet = _policies.Where(p => policies.Contains(p.Name)).ToArray();
            IPolicy[] policiesToReset = _policies.Except(supportedPoliciesToSet).ToArray();

            // Logs, for example, "1 (B) policies have to be set", or "0 policies have to be set"
            // with no name list.
            _logging.Diagnostic($"{supportedPoliciesToSet.Length}" +
                                $"{(supportedPoliciesToSet.Length != 0 ? $" ({string.Join(", ", supportedPoliciesToSet.Select(p => p.Name))})" : string.Empty)} " +
                                $"policies have to be set");

            if (policiesToReset.Length != 0)
            {
                _logging.Diagnostic($"{policiesToReset.Length} ({string.Join(", ", policiesToReset.Select(p => p.Name))}) policies have to be reset");
                // Resets finish before any set starts. Reverse() yields IEnumerable<IPolicy>,
                // which binds to the private Reset overload.
                await Reset(policiesToReset.Reverse(), metadata);
            }
            else
            {
                _logging.Diagnostic("There is no policies which have to be reset");
            }

            if (supportedPoliciesToSet.Length != 0)
            {
                // An IPolicy array binds to the private Set overload, not this string-based one,
                // so this call does not recurse.
                await Set(supportedPoliciesToSet, metadata);
            }
        }

        public async Task Reset([NotNull] IEnumerable<string> policies, [NotNull] IReadOnlyDictionary<string, string> metadata)
        {
            if (policies == null)
            {
                throw new ArgumentNullException(nameof(policies));
            }

            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata));
            }

            // Matching policies are reset newest-registered first, the same order Set uses for its
            // resets.
            List<IPolicy> suitablePolicies = _policies.Where(policy => policies.Contains(policy.Name))
                                                      .Reverse()
                                                      .ToList();

            await Reset(suitablePolicies, metadata);
        }

        /// <summary>
        /// For each policy the checks run in a fixed order: implicit-set policies are skipped as
        /// already set, never-set policies are skipped, policies already set are skipped, and only
        /// the rest get TrySet. A false result is only logged; an exception from IsSet or TrySet
        /// ends the loop and leaves later policies untouched.
        /// </summary>
        private async Task Set(IEnumerable<IPolicy> policies, IReadOnlyDictionary<string, string> metadata)
        {
            foreach (IPolicy policy in policies)
            {
                _logging.Diagnostic($"Attempt to set policy '{policy.Name}'");

                if (policy.IsImplicitSetPolicy())
                {
                    _logging.Diagnostic($"Policy '{policy.Name}' is already set. It's classified as 'implicit set' policy");
                    continue;
                }

                if (policy.IsNeverSetPolicy())
                {
                    _logging.Diagnostic($"Policy '{policy.Name}' hasn't been set. It's classified as 'never set' policy");
                    continue;
                }

                if (await policy.IsSet(metadata))
                {
                    _logging.Diagnostic($"Policy '{policy.Name}' is already set");
                    continue;
                }

                bool isSet = await policy.TrySet(metadata);
                _logging.Event($"Policy '{policy.Name}' has{(isSet ? string.Empty : "n't")} been set");
            }
        }

        /// <summary>
        /// Mirrors Set: implicit-set policies are never reset, never-set ones count as already
        /// reset, and TryReset is called only on policies that IsSet reports as set.
        /// </summary>
        private async Task Reset(IEnumerable<IPolicy> policies, IReadOnlyDictionary<string, string> metadata)
        {
            foreach (IPolicy policy in policies)
            {
                _logging.Diagnostic($"Attempt to reset policy '{policy.Name}'");

                if (policy.IsImplicitSetPolicy())
                {
                    _logging.Diagnostic($"Policy '{policy.Name}' hasn't been reset. It's classified as 'implicit set' policy");
                    continue;
                }

                if (policy.IsNeverSetPolicy())
                {
                    _logging.Diagnostic($"Policy '{policy.Name}' is already reset. It's classified as 'never set' policy");
                    continue;
                }

                if (!await policy.IsSet(metadata))
                {
                    _logging.Diagnostic($"Policy '{policy.Name}' is already reset");
                    continue;
                }

                bool reset = await policy.TryReset(metadata);
                _logging.Event($"Policy '{policy.Name}' has{(reset ? string.Empty : "n't")} been reset");
            }
        }

        /// <summary>
        /// Equates policies by name, with an ordinal, case-sensitive comparison; Register uses it
        /// to find the entry to replace.
        /// </summary>
        private class PolicyEqualityComparer : IEqualityComparer<IPolicy>
        {
            public bool Equals(IPolicy left, IPolicy right)
            {
                // A null right side never matches.
                if (right == null)
                {
                    return false;
                }

                if (ReferenceEquals(left, right))
                {
                    return true;
                }

                return string.Equals(left.Name, right.Name);
            }

            /// <summary>
            /// Consistent with Equals: equal names give equal hash codes, and null hashes to 0.
            /// </summary>
            public int GetHashCode(IPolicy policy)
            {
                if (policy == null)
                {
                    return 0;
                }

                return policy.Name.GetHashCode();
            }
        }
    }
}

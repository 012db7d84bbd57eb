/*
 * Picks between a specialised and a fallback behaviour for set, reset and is-set checks, based on
 * a metadata dictionary. Each public operation looks up the subclass's MetadataKey. When it finds
 * a value that is not null or whitespace, it passes that value, along with the full dictionary, to
 * the matching protected abstract overload. Otherwise it forwards the whole call unchanged to the
 * fallback IPolicy given at construction. Both paths are logged, and a null dictionary throws
 * before any lookup.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;

namespace MiroNor.Common.Application.Policies
{
    public abstract class BasePolicy : IPolicy
    {
        /// <summary>
        /// Receives every call whose metadata has no usable value under MetadataKey; its result is
        /// returned as is.
        /// </summary>
        private readonly IPolicy _fallbackPolicy;
        private readonly ILogging _logging;

        [NotNull]
        public abstract string Name { get; }

        /// <summary>
        /// Dictionary key whose value decides whether this policy or the fallback handles an
        /// operation.
        /// </summary>
        [NotNull]
        protected abstract string MetadataKey { get; }

        /// <summary>
        /// Called only with a targetMetadata that is neither null nor whitespace, taken from
        /// allMetadata under MetadataKey.
        /// </summary>
        [NotNull]
        protected abstract Task<bool> TrySet(
            [NotNull] IReadOnlyDictionary<string, string> allMetadata,
            [NotNull] string targetMetadata,
            CancellationToken cancellationToken = default(CancellationToken));

        [NotNull]
        protected abstract Task<bool> TryReset(
            [NotNull] IReadOnlyDictionary<string, string> allMetadata,
            [NotNull] string targetMetadata,
            CancellationToken cancellationToken = default(CancellationToken));

        [NotNull]
        protected abstract Task<bool> IsSet(
            [NotNull] IReadOnlyDictionary<string, string> allMetadata,
            [NotNull] string targetMetadata,
            CancellationToken cancellationToken = default(CancellationToken));

        protected BasePolicy([NotNull] IPolicy fallbackPolicy,
            [NotNull] ILogging logging)
        {
            _fallbackPolicy = fallbackPolicy ?? throw new ArgumentNullException(nameof(fallbackPolicy));
            _logging = logging ?? throw new ArgumentNullException(nameof(logging));
        }

        [NotNull]
        public Task<bool> TrySet(
            [NotNull] IReadOnlyDictionary<string, string> metadata,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata));
            }

            // Whitespace counts as missing: if MetadataKey is "k" and the dictionary holds "k"
            // mapped to "  ", the fallback policy handles the call.
            if (metadata.TryGetValue(MetadataKey, out var policyMetadata) && !string.IsNullOrWhiteSpace(policyMetadata))
            {
                _logging.Diagnostic($"Set operation founds '{MetadataKey}' configuration for policy '{Name}'. Use '{MetadataKey}.{Name}' policy");
                // The string second argument makes overload resolution pick the protected abstract
                // TrySet, not this public method.
                return TrySet(metadata, policyMetadata, cancellationToken);
            }

            _logging.Diagnostic($"Set operation cannot find '{MetadataKey}' configuration for policy '{Name}'. Use default policy");
            // The fallback receives the original dictionary, so it can run its own key lookup.
            return _fallbackPolicy.TrySet(metadata, cancellationToken);
        }

        [NotNull]
        public Task<bool> TryReset(
            [NotNull] IReadOnlyDictionary<string, string> metadata,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata));
            }

            if (metadata.TryGetValue(MetadataKey, out var policyMetadata) && !string.IsNullOrWhiteSpace(policyMetadata))
            {
                _logging.Diagnostic($"Reset operation founds '{MetadataKey}' configuration for policy '{Name}'. Use '{MetadataKey}.{Name}' policy");
                // Resolves to the protected abstract TryReset because of the string argument.
                return TryReset(metadata, policyMetadata, cancellationToken);
            }

            _logging.Diagnostic($"Reset operation cannot find '{MetadataKey}' configuration for policy '{Name}'. Use default policy");
            return _fallbackPolicy.TryReset(metadata, cancellationToken);
        }

        /// <summary>
        /// Same key check and fallback as TrySet and TryReset, applied to querying the state.
        /// </summary>
        [NotNull]
        public Task<bool> IsSet(
            [NotNull] IReadOnlyDictionary<string, string> metadata,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata));
            }

            if (metadata.TryGetValue(MetadataKey, out var policyMetadata) && !string.IsNullOrWhiteSpace(policyMetadata))
            {
                _logging.Diagnostic($"IsSet operation founds '{MetadataKey}' configuration for policy '{Name}'. Use '{MetadataKey}.{Name}' policy");
                return IsSet(metadata, policyMetadata, cancellationToken);
            }

            _logging.Diagnostic($"IsSet operation cannot find '{MetadataKey}' configuration for policy '{Name}'. Use default policy");
            return _fallbackPolicy.IsSet(metadata, cancellationToken);
        }
    }
}

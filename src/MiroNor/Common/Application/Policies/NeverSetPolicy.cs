/*
 * Implements IPolicy as a policy whose set, reset and is-set operations all report TaskEx.False
 * without examining the metadata or the cancellation token. The metadata argument is neither read
 * nor null-checked. The only validation is a non-null name in the constructor. It can be passed
 * wherever an IPolicy is expected, such as the fallback of BasePolicy.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Application.Policies
{
    public sealed class NeverSetPolicy : IPolicy
    {
        public NeverSetPolicy([NotNull] string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }

        public Task<bool> TrySet(IReadOnlyDictionary<string, string> metadata, CancellationToken cancellationToken = default(CancellationToken))
        {
            return TaskEx.False;
        }

        public Task<bool> TryReset(IReadOnlyDictionary<string, string> metadata, CancellationToken cancellationToken = default(CancellationToken))
        {
            return TaskEx.False;
        }

        public Task<bool> IsSet(IReadOnlyDictionary<string, string> metadata, CancellationToken cancellationToken = default(CancellationToken))
        {
            return TaskEx.False;
        }
    }
}

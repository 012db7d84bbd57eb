/*
 * Declares a named policy that can be set, reset or queried against a string metadata map. Each
 * operation returns a task of its outcome and takes an optional cancellation token that defaults
 * to none.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Application.Policies
{
    public interface IPolicy
    {
        [NotNull]
        string Name { get; }

        [NotNull]
        Task<bool> TrySet(
                [NotNull] IReadOnlyDictionary<string, string> metadata,
                CancellationToken cancellationToken = default(CancellationToken));

        [NotNull]
        Task<bool> TryReset(
                [NotNull] IReadOnlyDictionary<string, string> metadata,
                CancellationToken cancellationToken = default(CancellationToken));

        [NotNull]
        Task<bool> IsSet(
                [NotNull] IReadOnlyDictionary<string, string> metadata,
                CancellationToken cancellationToken = default(CancellationToken));
    }
}

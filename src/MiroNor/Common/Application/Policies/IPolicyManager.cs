/*
 * Declares a manager of registered policies that sets or resets the ones named in a list, using
 * shared metadata. Registrations can be removed one at a time or all at once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Application.Policies
{
    public interface IPolicyManager
    {
        void Register([NotNull] IPolicy policy);

        void Unregister([NotNull] IPolicy policy);

        void UnregisterAll();

        [NotNull]
        Task Set(
                [NotNull] IEnumerable<string> policies,
                [NotNull] IReadOnlyDictionary<string, string> metadata);

        [NotNull]
        Task Reset(
                [NotNull] IEnumerable<string> policies,
                [NotNull] IReadOnlyDictionary<string, string> metadata);
    }
}

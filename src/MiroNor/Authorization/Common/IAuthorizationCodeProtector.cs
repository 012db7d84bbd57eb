/*
 * Converts an AuthorizationCode to a string and back; both directions are async, take a
 * cancellation token, and mark their argument as not null.
 */
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Authorization.Common {
    public interface IAuthorizationCodeProtector {
        Task<string> ProtectAsync([NotNull] AuthorizationCode authorizationCode, CancellationToken cancellationToken = default);

        Task<AuthorizationCode> UnprotectAsync([NotNull] string authorizationCode, CancellationToken cancellationToken = default);
    }
}

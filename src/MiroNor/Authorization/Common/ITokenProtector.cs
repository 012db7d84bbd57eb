/*
 * Turns a token ticket into an access-token or refresh-token string and back, with one protect and
 * unprotect pair for each token kind; every argument is marked not null and every call takes an
 * optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Authorization.Common {
    public interface ITokenProtector {
        Task<string> ProtectAccessTokenAsync([NotNull] ITokenTicket ticket, CancellationToken cancellationToken = default);

        Task<ITokenTicket> UnprotectAccessTokenAsync([NotNull] string accessToken, CancellationToken cancellationToken = default);

        Task<string> ProtectRefreshTokenAsync([NotNull] ITokenTicket ticket, CancellationToken cancellationToken = default);

        Task<ITokenTicket> UnprotectRefreshTokenAsync([NotNull] string refreshToken, CancellationToken cancellationToken = default);
    }
}

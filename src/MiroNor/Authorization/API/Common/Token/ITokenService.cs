/*
 * Declares token issuing and token inspection as async calls; status and claims both take an
 * access token string and yield claims.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Authorization.API.Common.Token
{
	public interface ITokenService
	{
		Task<TokenResponse> IssueAsync(TokenRequest request, CancellationToken cancellation = default);
		Task<IEnumerable<Claim>> GetStatusAsync(string accessToken, CancellationToken cancellation = default);
		Task<IEnumerable<Claim>> GetClaimsAsync(string accessToken, CancellationToken cancellation = default);
	}
}

// Part of the stand-in for the product's servers: the authorization server's tokens. 001's ITokenServiceContract (issue,
// status, decipher) and the routes the app calls that no 001 contract describes (ISignInServiceContract: the web
// sign-in page, the token endpoint answering JSON, its status and the sign-out), over in-memory tickets.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using MiroNor.Authorization.API.Common.Token;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Common.Extensions;
using MiroNor.Common.Authorization;
using MiroNor.Common.Exceptions;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Timing;
using Claim = MiroNor.Authorization.API.Common.Token.Claim;

namespace MiroNor.Servers.Authorization
{
    /// <summary>The routes of the app's sign-in that 001's contracts lack (the token endpoint here answers JSON, as the app reads it).</summary>
    [ServiceContract(Name = "SignInService")]
    public interface ISignInServiceContract
    {
        /// <summary>The web sign-in page: signs the user in by name and redirects to the return URL with the tokens in its query.</summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "signin?returnurl={returnUrl}&username={username}")]
        Task SignInPageAsync(string returnUrl, string username);

        /// <summary>Issues a token for a form grant (password or refresh_token).</summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "token", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        Task<TokenResponse> IssueAsync(Stream body);

        /// <summary>The claims of the bearer's token (401 when it is not valid).</summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "token/status")]
        Task<IEnumerable<Claim>> GetInfoAsync();

        /// <summary>Revokes the bearer's tokens (its session).</summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "signout")]
        Task SignOutAsync();
    }

    /// <summary>Issues, checks and revokes tokens; signs users in through the web page.</summary>
    public sealed class TokenService : ITokenServiceContract, ISignInServiceContract
    {
        private readonly TokenStore _tokens;
        private readonly IAuthenticationManager _manager;
        private readonly UserDirectory _directory;

        public TokenService(TokenStore tokens, IAuthenticationManager manager, UserDirectory directory)
        {
            _tokens = tokens;
            _manager = manager;
            _directory = directory;
        }

        public async Task<TokenResponse> IssueAsync(Stream body)
        {
            var request = TokenRequest.FromNameValueCollection(HttpUtility.ParseQueryString(await new StreamReader(body).ReadToEndAsync()));
            ClaimsIdentity identity;
            switch (request.GrantType)
            {
                case "password":
                    try
                    {
                        var principal = await _manager.AuthenticateAsync(UserDirectory.PasswordProviderType, request.UserName, request.Password);
                        identity = NewIdentity(principal);
                        identity.SetUsernamePasswordAuthenticationMethod();
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        throw new WebApiException("invalid_grant: " + e.Message, HttpStatusCode.BadRequest);
                    }
                    break;
                case "refresh_token":
                    identity = _tokens.Find(request.RefreshToken, true)?.Identity
                        ?? throw new WebApiException("invalid_grant: the refresh token is unknown, expired or revoked.", HttpStatusCode.BadRequest);
                    break;
                default:
                    throw new WebApiException("unsupported_grant_type: " + request.GrantType, HttpStatusCode.BadRequest);
            }
            return await IssueAsync(identity);
        }

        public Task<IEnumerable<Claim>> GetInfoAsync() => Task.FromResult(ClaimsOf(BearerTicket()));

        public async Task<IEnumerable<Claim>> GetClaimsAsync(Stream body)
        {
            var token = (await new StreamReader(body).ReadToEndAsync()).Trim();
            return ClaimsOf(_tokens.Find(token, false) ?? throw new KeyNotFoundException("The access token is unknown, expired or revoked."));
        }

        public async Task SignInPageAsync(string returnUrl, string username)
        {
            if (string.IsNullOrWhiteSpace(returnUrl) || !Uri.TryCreate(returnUrl, UriKind.Absolute, out _))
                throw new ArgumentException("The sign-in page needs the return URL (returnurl).");
            var user = _directory.Locked(d => d.FindUser(username ?? ""))
                ?? throw new WebApiException($"Unknown user '{username}'.", HttpStatusCode.Forbidden);
            var identity = NewIdentity(await _manager.CreatePrincipalAsync(UserDirectory.PasswordProviderType, user.ToPrincipal(), null));
            identity.SetExternalAuthenticationMethod();
            var token = await IssueAsync(identity);

            var query = HttpUtility.ParseQueryString("");
            query["access_token"] = token.AccessToken;
            query["refresh_token"] = token.RefreshToken;
            query["issued_at"] = token.Issued.ToString("o");
            query["expires_at"] = token.Expires.ToString("o");
            query["expires_in"] = token.ExpiresIn.ToString();
            query["token_type"] = token.TokenType;
            query["username"] = token.UserName;
            query["user_ref"] = token.UserRef;
            var context = HttpRequestContext.Current;
            context.ResponseStatusCode = HttpStatusCode.Found;
            context.ResponseHeaders["Location"] = returnUrl + (returnUrl.Contains('?') ? "&" : "?") + query;
        }

        public Task SignOutAsync()
        {
            _tokens.Revoke(BearerTicket().Identity.GetSecurityContextId());
            return Task.CompletedTask;
        }

        private static ClaimsIdentity NewIdentity(IAuthenticationPrincipal principal)
        {
            var identity = (ClaimsIdentity)principal.Identity;
            identity.SetUserRef(principal.Id.ToString());
            return identity;
        }

        private async Task<TokenResponse> IssueAsync(ClaimsIdentity identity)
        {
            var info = await identity.GetTokenInfoAsync(_tokens, _tokens, _tokens.Clock);
            return new TokenResponse
            {
                AccessToken = info.AccessToken, TokenType = info.TokenType, ExpiresIn = info.ExpiresIn, RefreshToken = info.RefreshToken,
                UserName = info.UserName, UserRef = info.UserRef, Issued = info.Issued, Expires = info.Expires,
            };
        }

        private ITokenTicket BearerTicket()
        {
            var header = HttpRequestContext.Current.RequestHeaders?["Authorization"];
            var token = header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
            return _tokens.Find(token, false) ?? throw new WebApiException("The access token is missing, unknown, expired or revoked.", HttpStatusCode.Unauthorized);
        }

        private static IEnumerable<Claim> ClaimsOf(ITokenTicket ticket) =>
            ticket.Identity.Claims.Select(c => new Claim { Type = c.Type, Value = c.Value })
                .Append(new Claim { Type = ClaimTypes.Expired, Value = ticket.Expires.ToString("o") })
                .ToList();
    }

    /// <summary>Access and refresh tokens: random strings that stand for tickets kept in memory until they expire or are revoked.</summary>
    public sealed class TokenStore : ITokenProtector, ITokenLifetimeConfiguration
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, (ITokenTicket Ticket, bool Refresh)> _tickets = new Dictionary<string, (ITokenTicket, bool)>();

        public TokenStore(TimeSpan accessTokenLifetime, TimeSpan refreshTokenLifetime, IClock clock)
        {
            AccessTokenLifetime = accessTokenLifetime;
            RefreshTokenLifetime = refreshTokenLifetime;
            Clock = clock;
        }

        public TimeSpan AccessTokenLifetime { get; }
        public TimeSpan RefreshTokenLifetime { get; }
        public IClock Clock { get; }

        /// <summary>The ticket of a token of that kind, or null when unknown, expired or revoked.</summary>
        public ITokenTicket Find(string token, bool refresh)
        {
            lock (_lock)
            {
                if (token == null || !_tickets.TryGetValue(token, out var entry) || entry.Refresh != refresh)
                    return null;
                if (Clock.UtcNow < entry.Ticket.Expires)
                    return entry.Ticket;
                _tickets.Remove(token);
                return null;
            }
        }

        /// <summary>Revokes every token of a session.</summary>
        public void Revoke(Guid securityContext)
        {
            lock (_lock)
            {
                foreach (var token in _tickets.Where(t => t.Value.Ticket.Identity.GetSecurityContextId() == securityContext).Select(t => t.Key).ToList())
                    _tickets.Remove(token);
            }
        }

        public Task<string> ProtectAccessTokenAsync(ITokenTicket ticket, CancellationToken cancellationToken = default) => Task.FromResult(Add(ticket, false));

        public Task<ITokenTicket> UnprotectAccessTokenAsync(string accessToken, CancellationToken cancellationToken = default) => Task.FromResult(Find(accessToken, false));

        public Task<string> ProtectRefreshTokenAsync(ITokenTicket ticket, CancellationToken cancellationToken = default) => Task.FromResult(Add(ticket, true));

        public Task<ITokenTicket> UnprotectRefreshTokenAsync(string refreshToken, CancellationToken cancellationToken = default) => Task.FromResult(Find(refreshToken, true));

        private string Add(ITokenTicket ticket, bool refresh)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            lock (_lock) _tickets[token] = (ticket, refresh);
            return token;
        }
    }
}

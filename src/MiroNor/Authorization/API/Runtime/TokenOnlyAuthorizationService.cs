/*
 * Holds a token set handed in from outside and turns the server's status claims for it into an
 * identity, principal and expiry that callers can observe. SignInByTokenAsync and every renewal
 * exchange the stored refresh token for a new token set. UpdateTokenInfoAsync then fetches claims
 * into ProcessClaims, stores the token, raises PropertyChanged and arms the timer to announce
 * expiry. Concurrent renewals share one TaskCompletionSource held in _activeRenewTask, while
 * sign-in and the renewal bodies run through the shared _syncContext queue. Sign-in by name and
 * sign-out are not supported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common.Token;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Common.Model;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Net.Http.Exceptions;
using MiroNor.Common.Timing;
using MiroNor.Common.Utils;
using Claim = System.Security.Claims.Claim;
using TokenClaim = MiroNor.Authorization.API.Common.Token.Claim;

namespace MiroNor.Authorization.API.Runtime {

    public class TokenOnlyAuthorizationService : 
            IAuthorizationService, INotifyPropertyChanged, IAuthenticationInfo {

        private readonly ITokenService _tokenClient;

        private readonly IClock _clock;
        private readonly ITimer _timer;

        private        ITokenInfo       _tokenInfo;
        /// <summary>
        /// The renewal currently in flight. Callers that don't force a new token join it instead of
        /// starting their own, and its own continuation clears it when it completes.
        /// </summary>
        private        TaskCompletionSource<bool> _activeRenewTask;
        private readonly DelegateQueue  _syncContext = new DelegateQueue();

        public TokenOnlyAuthorizationService       ([NotNull] ITokenService tokenClient, 
                                                    [CanBeNull] IClock clock = null) {
            this._tokenClient = tokenClient ?? throw new ArgumentNullException(nameof(tokenClient));
            this._clock       = clock ?? Clock.Default;
            this._timer       = this._clock.CreateTimer(() => {
                // IsValid is computed on each read, so this timer is what tells listeners that it
                // turned false after expiry.
                this.OnPropertyChanged("IsValid");
            });
            // Starts from placeholder claims: Expires is default, so IsValid is false until a
            // token is accepted.
            this.ProcessClaims(null);
        }

        public bool       IsValid  => this.IsAuthenticatedInternal();
        public DateTime   Expires  { get; private set; }
        public DateTime   Created  { get; private set; }
        public DateTime   Updated  { get; private set; }
        public IIdentity  Identity { get; private set; }
        public System.Security.Principal.IPrincipal Principal  { get; private set; }
        public string     AccessToken  => this._tokenInfo?.AccessToken;
        public string     RefreshToken  => this._tokenInfo?.RefreshToken;
	
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action                      RenewAccessTokenFailed;
        public event Action<string>              SignInFailed;
        public event Action                      SignInSucceeded;
        public event Action                      SignOut;
        public event Action                      SignedOut;

        public Task<bool> SignInAsync(string username) {
            return Task.FromException<bool>(new NotSupportedException());
        }

        public Task<bool> SignInByTokenAsync([NotNull] ITokenInfo tokenInfo) {
            return this._syncContext.DoAsync (async () => {
                try {
                    // Only the refresh token of the supplied token set is used; its access token
                    // is ignored and the issued token set replaces it.
                    await this.GetNewTokenInfoAndUpdateNeeds(tokenInfo).ConfigureAwait(false);
                    this.SignInSucceeded?.Invoke();
                    return true;
                } catch (Exception e) {
                    // State is cleared to the placeholder before SignInFailed runs, so handlers
                    // already see a signed-out service.
                    await this.UpdateTokenInfoAsync(null).ConfigureAwait(false);
                    this.SignInFailed?.Invoke(e.Message);
                    return false;
                }
            });
        }

        public Task<bool>  SignOutAsync() {
            return Task.FromException<bool>(new NotSupportedException());
        }

        public Task<bool> RenewAccessTokenAsync(string invalidAccessToken = null) {
            return this.RenewAccessTokenAsync(invalidAccessToken, false, true);
        }

        public Task<bool> IsAuthenticated() {
            return Task.FromResult(this.IsAuthenticatedInternal());
        }

        public Task<string> GetAccessTokenAsync() {
            return Task.FromResult(this._tokenInfo?.AccessToken);
        }

        public async Task<bool> TryAuthorize() {
            var accessToken = this._tokenInfo?.AccessToken;
            if (string.IsNullOrWhiteSpace(accessToken)) {
                return false;
            }
            try {
                var renewResult = await this.RenewAccessTokenAsync(null, true, false).ConfigureAwait(false);
                if (!renewResult) {
                    return false;
                }
            }
            catch (ConnectionException) {
                // An unreachable token server leaves the existing token in place and still counts
                // as authorized; other exceptions propagate to the caller.
                return true;
            }

            return true;
        }
        protected async Task UpdateTokenInfoAsync(ITokenInfo tokenInfo, CancellationToken cancellationToken = default) {
            if (tokenInfo == null) {
                this.ProcessClaims(null);
            } else {
                try {
                    // Claims are fetched before _tokenInfo is assigned. If the status call fails,
                    // the token is still stored, but placeholder claims leave Expires at default
                    // and IsValid false.
                    var claims  = await this._tokenClient.GetStatusAsync(tokenInfo.AccessToken, cancellationToken ).ConfigureAwait(false);
                    this.ProcessClaims(claims);
                } catch {
                    this.ProcessClaims(null);
                }
            }
            this._tokenInfo = tokenInfo;

            this.OnPropertyChanged("IsValid");
            this.OnPropertyChanged("Identity");
            this.OnPropertyChanged("Principal");
            this.OnPropertyChanged("Created");
            this.OnPropertyChanged("Expires");
            this.OnPropertyChanged("Updated");


            // Fires one second past the claimed expiry so that IsValid is already false when
            // listeners re-read it.
            this._timer.Change(this.Expires.AddSeconds(1));
        }

        private async Task GetNewTokenInfoAndUpdateNeeds(ITokenInfo tokenInfo) {
            var tokenResponse = await this._tokenClient.IssueAsync(new TokenRequest {
                GrantType = "refresh_token",
                RefreshToken = tokenInfo.RefreshToken
            }).ConfigureAwait(false);
            
            await this.UpdateTokenInfoAsync(tokenResponse).ConfigureAwait(false);
        }
        private Task<bool> RenewAccessTokenAsync(string invalidAccessToken, bool getNewToken, bool raiseFailEvent) {
            var originTokenInfo = this._tokenInfo;
            if (originTokenInfo == null) {
                // Raised even when the caller asked for no failure events, because there is no
                // refresh token to use.
                this.RenewAccessTokenFailed?.Invoke();
                return Task.FromResult(false);
            }

            // Fast path without queuing. For example, with a valid token and invalidAccessToken
            // null, null differs from the stored token, so the method returns true at once.
            if (!getNewToken && this.IsAuthenticatedInternal() &&
                invalidAccessToken != originTokenInfo.AccessToken) {
                return Task.FromResult(true);
            }

            var renewTcs = TcsEx<bool>.Asynchronous;
            Func<Task> renewAsync = () => this._syncContext.DoAsync(async () => {
                // Re-checked inside the queue because an earlier queued renewal may have replaced
                // the token. The token is also verified with the server before it is kept.
                if (!getNewToken && await this.IsAuthenticated().ConfigureAwait(false) &&
                    await this.VerifyAccessToken().ConfigureAwait(false)) {
                    renewTcs.TrySetResult(true);
                    return;
                }
                try {
                    await this.GetNewTokenInfoAndUpdateNeeds(originTokenInfo).ConfigureAwait(false);
                    renewTcs.TrySetResult(true);
                } catch (Exception e) {
                    renewTcs.TrySetException(e);
                }
            });
            if (!getNewToken) {
                // Only the caller that installs its TCS starts the renewal; later non-forced
                // callers receive the in-flight task, so overlapping requests share one renewal.
                var activeRenewTask = Interlocked.CompareExchange(ref this._activeRenewTask, renewTcs, null);

                if (activeRenewTask != null) {
                    return activeRenewTask.Task;
                }
                ObjectExtensions.Touch(renewAsync());
            } else {
                // A forced renewal always replaces the active TCS. If another renewal is running,
                // the forced one starts only after that one finishes, whatever its outcome.
                var activeRenewTask = Interlocked.Exchange(ref this._activeRenewTask, renewTcs);
                if (activeRenewTask != null) {
                    _ = activeRenewTask.Task.ContinueWith(t => renewAsync());
                } else {
                    ObjectExtensions.Touch(renewAsync());
                }
            }
            _ = renewTcs.Task.ContinueWith(tr => {
                // Clears the slot only if it still holds this TCS, so a forced renewal that
                // replaced it stays visible to callers that join later.
                _ = Interlocked.CompareExchange(ref this._activeRenewTask, null, renewTcs);
                if (raiseFailEvent) {
                    // The code above only ever sets renewTcs to true or to an exception, so in
                    // practice this event follows a failed exchange.
                    if (tr.IsFaulted || (tr.IsCompleted && !tr.Result)) {
                        this.RenewAccessTokenFailed?.Invoke();
                    }
                }
            });
            return renewTcs.Task;
        }
        private async Task<bool> VerifyAccessToken() {
            var accessToken = this._tokenInfo?.AccessToken;
            if (string.IsNullOrWhiteSpace(accessToken)) {
                return false;
            }
            try {
                var claims = await this._tokenClient.GetStatusAsync(accessToken).ConfigureAwait(false);
                this.ProcessClaims(claims);
                return true;
            } catch {
                return false;
            }
        }
        private bool IsAuthenticatedInternal() {
            // The token counts as valid up to and including Expires. After placeholder claims,
            // Expires is the DateTime default, so this is false for any current clock.
            return !string.IsNullOrWhiteSpace(this._tokenInfo?.AccessToken) && this._clock.UtcNow <= this.Expires;
        }
        private void ProcessClaims(IEnumerable<TokenClaim> claims) {
            if (claims == null) {
                this.Expires = default;
                this.Identity = new ClaimsIdentity(Enumerable.Repeat(new Claim(ClaimTypes.Name, "?"), 1));
                this.Principal = new ClaimsPrincipal(this.Identity);
                return;
            }
            var claimsList = claims.Select(c => new Claim(c.Type, c.Value)).ToList();
            var authenticationMethodClaim = claimsList.Find(c => string.Equals(c.Type, ClaimTypes.AuthenticationMethod));
            // A non-null authentication type makes ClaimsIdentity.IsAuthenticated true;
            // "Signature" is used when the token carries no authentication-method claim, whereas
            // the placeholder identity has no type.
            var authenticationMethod = authenticationMethodClaim?.Value ?? "Signature";
            var id = new ClaimsIdentity(claimsList, authenticationMethod);
            var principal = new ClaimsPrincipal(id);
            // Expires changes only when the expiration claim parses; otherwise the previous value,
            // possibly default, is kept. The parsed value is converted to UTC to match
            // _clock.UtcNow.
            if (DateTime.TryParse(principal.FindFirst(ClaimTypes.Expired)?.Value, out var expires)) {
                this.Expires = expires.ToUniversalTime();
            }

            // Created is set on the first accepted claim set and is never reset afterwards, even
            // by placeholder claims.
            if (this.Created == default) {
                this.Created = this._clock.UtcNow;
            }
            this.Updated = this._clock.UtcNow;

            this.Identity = id;
            this.Principal = principal;
        }
        private void OnPropertyChanged(string propertyName) {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Obtains OAuth access tokens from the credential's authorization server and keeps one current
 * token for callers. GetAccessTokenAsync and RenewAccessTokenAsync both do their work inside
 * delegates passed to the shared _syncContext queue, where they read or replace _tokenInfo. Each
 * new token goes through UpdateTokenInfo, which, when auto-renew is on, arms the timer so that it
 * calls RenewAccessTokenAsync before the token expires. Renewal tries the refresh-token grant
 * first and falls back to the credential grant built at construction. The sign-in members and
 * events are not supported and fail on use.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common.Token;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Common.Model;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Net.Http.Exceptions;
using MiroNor.Common.Timing;
using MiroNor.Common.Utils;

namespace MiroNor.Authorization.API.Runtime {

    internal class OAuthAuthorizationService : IAuthorizationService {
        [NotNull]
        private readonly IClock                  _clock;
        [CanBeNull]
        private readonly ITimer                  _autoRenewTimer;
        [NotNull]
        private readonly ITokenService           _tokenService;
        [NotNull]
        private readonly TokenRequest            _tokenRequest;
        [NotNull]
        private readonly DelegateQueue           _syncContext = new DelegateQueue();
        private          ITokenInfo _tokenInfo;

        public OAuthAuthorizationService             (
                    [NotNull] IWebApiClient apiClient, [NotNull] OAuthCredential credential, 
                    bool    autoRenew = true, [CanBeNull]  IClock clock = null) {
            this._clock = clock ?? Clock.Default;
            if (autoRenew) {
                // Without auto-renew the timer stays null, so UpdateTokenInfo schedules nothing
                // and tokens are renewed only on demand.
                this._autoRenewTimer = this._clock.CreateTimer(this.AutoRenewToken);
            }
            this._tokenService = new Token.Client(apiClient.WithAddress(credential.AuthServer));
            // Built once from the credential and reused for every credential-grant request in both
            // token methods.
            this._tokenRequest = TokenRequest.FromNameValueCollection(credential.GetOAuthRequestParameters());
        }


        public Task<bool> RenewAccessTokenAsync(string invalidAccessToken = null) {
            return this._syncContext.DoAsync(async () => {
                // Another caller already replaced the token that this caller reported as rejected,
                // so the current token is kept. A null invalidAccessToken never takes this path
                // and always forces a renewal.
                if (this.IsValidCurrentToken() && invalidAccessToken != null &&
                    !string.Equals(this._tokenInfo.AccessToken, invalidAccessToken)) {
                    return true;
                }

                try {
                    var newTokenInfo = await this._tokenService.IssueAsync(new TokenRequest {
                        GrantType   = "refresh_token",
                        RefreshToken = this._tokenInfo.RefreshToken
                    });
                    this.UpdateTokenInfo(newTokenInfo);
                    return true;
                } catch { }

                try {
                    var newTokenInfo = await this._tokenService.IssueAsync(this._tokenRequest);
                    this.UpdateTokenInfo(newTokenInfo);
                    return true;
                } catch {
                    return false;
                }
            });
        }
        public Task<string> GetAccessTokenAsync() {
            return this._syncContext.DoAsync(async () => {
                if (!this.IsValidCurrentToken()) {
                    // An absent or expired token is replaced through the credential grant, not a
                    // refresh; a failure faults the returned task.
                    var newTokenInfo = await this._tokenService.IssueAsync(this._tokenRequest);
                    this.UpdateTokenInfo(newTokenInfo);
                }
                return this._tokenInfo.AccessToken;
            });
        }
        private bool IsValidCurrentToken() {
            // The comparison is strict, so a token counts as expired at its exact expiry instant.
            return this._tokenInfo != null && this._clock.UtcNow < this._tokenInfo.Expires;
        }
        private void AutoRenewToken() {
            // This is the timer callback and the returned task is discarded, so a failed renewal
            // only shows up on the next token request.
            this.RenewAccessTokenAsync();
        }
        private void UpdateTokenInfo(TokenResponse tokenInfo) {
            this._tokenInfo = tokenInfo;
            // Re-arms the timer at 90% of the token lifetime; for example, ExpiresIn 3600
            // schedules renewal after 3240 seconds.
            this._autoRenewTimer?.Change(this._tokenInfo.ExpiresIn.Seconds().Times(0.9));
        }


        public event Action RenewAccessTokenFailed {
            add     {
                throw new NotSupportedException();
            } remove {
                throw new NotSupportedException();
            }
        }
        public event Action<string> SignInFailed {
            add     {
                throw new NotSupportedException();
            } remove {
                throw new NotSupportedException();
            }
        }
        public event Action SignInSucceeded {
            add     {
                throw new NotSupportedException();
            } remove {
                throw new NotSupportedException();
            }
        }
        public event Action SignOut {
            add     {
                throw new NotSupportedException();
            } remove {
                throw new NotSupportedException();
            }
        }
        public event Action SignedOut {
            add     {
                throw new NotSupportedException();
            } remove {
                throw new NotSupportedException();
            }
        }
        public Task<bool> SignInAsync(string username) {
            // Fails through the returned task rather than throwing at the call.
            return Task.FromException<bool>(new NotSupportedException());
        }
        public Task<bool> SignOutAsync() {
            return Task.FromException<bool>(new NotSupportedException());
        }
        public Task<bool> IsAuthenticated() {
            return Task.FromException<bool>(new NotSupportedException());
        }
        public Task<bool> TryAuthorize() {
            return Task.FromException<bool>(new NotSupportedException());
        }
    }
}

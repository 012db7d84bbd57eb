/*
 * Manages a user's authorization tokens: signing in through a browser-based web authenticator,
 * renewing the access token with a refresh token, verifying it against a status endpoint, and
 * signing out. Sign-in runs on the background thread: it loads unauthenticated settings, obtains a
 * token, loads authenticated settings, runs registered before-finish behaviours, then persists the
 * token and sign-in details. Concurrent renewals share one in-flight TaskCompletionSource held in
 * _activeRenewTask. Token state is read from and written to the settings object, and each write
 * raises PropertyChanged for the matching IAuthenticationClient properties. Callers can register
 * async behaviours that run before sign-in finishes, before authorization finishes, and before
 * sign-out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using Newtonsoft.Json;
using MiroNor.Common.Configuration;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Timing;
using MiroNor.Common.Extensions;
using MiroNor.Common.Net.Http.Exceptions;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Application.Policies;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Portable.Extensions;
using MiroNor.Authorization.Portable.Models;
using MiroNor.Authorization.Client;
using Xamarin.Essentials;

namespace MiroNor.Authorization.Portable.Services
{
    /// <summary>
    /// Serves both as the app-facing authorization service and as the IAuthenticationClient that
    /// supplies token data, with several interface members implemented explicitly over the
    /// persisted settings.
    /// </summary>
    public class AuthorizationService: IAuthorizationServiceWithBehaviours, IAuthenticationClient
    {
        /// <summary>
        /// Query parameter that carries the custom-scheme callback URI to the web sign-in page, so
        /// the page knows where to return the tokens.
        /// </summary>
        private const string ReturnUrlQueryStringParameterName = "returnurl";
        /// <summary>
        /// The renewal currently in flight, or null when none is running; it is swapped with
        /// Interlocked calls and cleared by the continuation of the task that owns it.
        /// </summary>
        private TaskCompletionSource<bool> _activeRenewTask;
        /// <summary>
        /// Holds a newly issued access token only while SignInAsync is running, before it has been
        /// persisted; it is null at all other times.
        /// </summary>
        private string _accessToken;
        private readonly IWebApiClient _webApiClient;
        /// <summary>
        /// Negative margin applied to the stored expiry, so a token counts as expired 30 seconds
        /// early; a token expiring at 12:00:00 is treated as invalid from 12:00:01 minus 30
        /// seconds, i.e. after 11:59:30.
        /// </summary>
        private readonly TimeSpan _tokenExpiryWindow = TimeSpan.FromSeconds(-30);
        private readonly ISettings _authSettings;
        private readonly ISettingsManager _settingsManager;
        private readonly IBackgroundThread _backgroundThread;
        private readonly IUIThread _uiThread;
        private readonly IClock _clock;
        private readonly INotifier _notifier;
        private readonly IPolicyManager _policyManager;
        private readonly Func<IEnumerable<IPoliciesSettings>> _getCurrentPolicies;
        /// <summary>
        /// The three behaviour lists are lazy so that ExecuteBehaviours can skip them cheaply with
        /// IsValueCreated when nothing was ever registered.
        /// </summary>
        private readonly Lazy<List<Func<Task>>> _beforeFinishSignInTasks = new Lazy<List<Func<Task>>>();
        private readonly Lazy<List<Func<Task>>> _beforeFinishAuthorizeTasks = new Lazy<List<Func<Task>>>();
        private readonly Lazy<List<Func<Task>>> _beforeSignOutTasks = new Lazy<List<Func<Task>>>();

        public AuthorizationService(
            [NotNull] IWebApiClient webApiClient, 
            [NotNull] ISettings authSettings,
            [NotNull] ISettingsManager settingsManager,
            [NotNull] IBackgroundThread backgroundThread,
            [NotNull] IUIThread uiThread,
            [NotNull] IClock clock,
            [NotNull] INotifier notifier,
            [NotNull] IPolicyManager policyManager,
            Func<IEnumerable<IPoliciesSettings>> getCurrentPolicies)
        {
            // Every request this class sends goes through the client returned by WithUserData,
            // called with this instance.
            _webApiClient = webApiClient.WithUserData(this);
            _authSettings = authSettings;
            _settingsManager = settingsManager;
            _backgroundThread = backgroundThread;
            _uiThread = uiThread;
            _clock = clock;
            _notifier = notifier;
            _policyManager = policyManager;
            _getCurrentPolicies = getCurrentPolicies;
        }

        /// <summary>
        /// Raised from the continuation of a renewal when it faults or yields false, and only for
        /// renewals started with raiseFailEvent set; TryAuthorize's renewal does not raise it.
        /// </summary>
        public event Action RenewAccessTokenFailed;
        public event Action<string> SignInFailed;
        public event Action SignInSucceeded;
        public event Action SignOut;
        public event Action SignedOut;

        public Task<bool> SignInAsync(string username)
        {
            return _backgroundThread.Run(async () =>
            {
                if (username != null)
                {
                    // Trimming happens before validation, so a username of only whitespace is
                    // judged by its empty trimmed form.
                    username = username.Trim();
                }

                var signInInfo = new UsernameSignInInfo(username);

                if (!signInInfo.IsValid())
                {
                    SignInFailed?.Invoke(Resources.Strings.Error_InvalidUserInfoProvided);
                    return false;
                }

                // Captured before the new sign-in so the user ref in the returned token can be
                // compared with whoever was signed in before.
                var previousUserRef = _authSettings.UserRef;
                try
                {
                    // The attempted username is recorded before any network work, so it is stored
                    // even when sign-in fails.
                    _settingsManager.SetSignInAttemptUsername(username);

                    var authorizationResponse = await SignInAsync(signInInfo);
                    
                    if (authorizationResponse == null || !authorizationResponse.IsSucceed)
                    {
                        return false;
                    }

                    //A user signed in, if the token comes back with a different user ref than we currently hold, our settings are not for the user.
                    //Rather than accumulated all settings keyed by user ref, because ths would not be right for a shared devices if ever the time
                    //comes for this client, then simply loose all settings for a previous user when logging in a new user

                    if (previousUserRef.DiffersFrom(authorizationResponse.Token.UserRef))
                    {
                        // A different user ref wipes settings and both sets of accepted terms, so
                        // the new user does not inherit the previous user's choices.
                        await _settingsManager.ResetSettingsAsync();
                        await _settingsManager.DeleteAcceptedGenericTermsAndConditionsAsync();
                        await _settingsManager.DeleteAcceptedCustomerTermsAndConditionsAsync();
                    }

                    //Signing in is still in progress but it is not completed it. Any actions before finish signing in, should be completed
                    //before the user is finally signed in.
                    if (!await ExecuteBeforeFinishSignInTasks())
                    {
                        // A failing before-finish behaviour aborts sign-in before anything is
                        // persisted; ExecuteBeforeFinishSignInTasks has already raised
                        // SignInFailed with the error message.
                        return false;
                    }

                    //Successful authentication and any BeforeFinish tasks are completed
                    await PersistAccessToken(authorizationResponse);
                    // The token is persisted before the sign-in info, and SignInSucceeded is
                    // raised only after both writes complete.
                    await StoreSignInInfo(username, signInInfo);

                    SignInSucceeded?.Invoke();
                    return true;
                }
                catch (Exception ex)
                {
                    // Connection exceptions rethrown by the token request end up here too, so
                    // every failure surfaces through SignInFailed and a false result rather than
                    // as a thrown exception.
                    SignInFailed?.Invoke(ex.Message);
                    return false;
                }
                finally
                {
                    // Runs on success, failure and exception alike, so GetAccessTokenAsync falls
                    // back to the persisted token once sign-in ends.
                    Interlocked.Exchange(ref _accessToken, null);
                }
            });
        }

        public Task<bool> SignOutAsync()
        {
            return _backgroundThread.Run(async () =>
            {
                // Errors from the before-sign-out behaviours are swallowed, so they never stop the
                // sign-out request.
                await ExecuteBeforeSignOutTasks();
                // The sign-out call is authorized and does not raise the client's failed event;
                // its outcome only decides the return value.
                var response = await _webApiClient.PostAsync(_authSettings.SignOutUri, new object(), new RequestOptions {RaiseFailedEvent = false, UseAuthorization = true});
                SignOut?.Invoke();
                //It doesn't matter if request fails, if user has requested sign off, ensure
                //token is deleted.
                await ClearAuthorizationData();
                // SignOut is raised before the local data is cleared and SignedOut after, so
                // handlers can act on either side of the cleanup.
                SignedOut?.Invoke();
                return response.IsSucceed;
            });
        }

        public Task<bool> RenewAccessTokenAsync(string invalidAccessToken = null)
        {
            // Public renewals never force a new token and always raise RenewAccessTokenFailed on
            // failure.
            return RenewAccessTokenAsync(invalidAccessToken, false, true);
        }

        private Task<bool> RenewAccessTokenAsync(string invalidAccessToken, bool getNewToken, bool raiseFailEvent)
        {
            //If logging off, get a new token regardless of what is deemed valid, e.g. _authSettings.AccessToken == invalidAccessToken
            if (!getNewToken && IsAuthenticatedInternal() && invalidAccessToken != _authSettings.AccessToken)
            {
                return Task.FromResult(true);
            }

            var renewTcs = TcsEx<bool>.Asynchronous;

            if (!getNewToken)
            {
                //Handle concurrent renew requests, where two or more requests are madefor new access
                //token, we will take the first and ignore the subsequent requests.
                //If the first request fails or does not complete immediately, subsequent requests for new
                //access tokens will have to wait for the first request to complete, then repeat the exercise
                //by replacing the assigned token source.
                var result = Interlocked.CompareExchange(ref _activeRenewTask, renewTcs, null);

                if (result != null)
                {
                    return result.Task;
                }                

                RenewAccessTokenInBackground(renewTcs, getNewToken);
            }
            else
            {
                //Replace await all active requests
                var existing = Interlocked.Exchange(ref _activeRenewTask, renewTcs);

                if (existing != null)
                {
                    existing.Task.ContinueWith(t => RenewAccessTokenInBackground(renewTcs, getNewToken));
                }
                else
                {
                    RenewAccessTokenInBackground(renewTcs, getNewToken);
                }
            }

            // The continuation is attached on every path that created a new source, so the active
            // slot is cleared and the failure event raised however the renewal ends.
            renewTcs.Task.ContinueWith(tr =>
            {
                // Clear in-flight task
                Interlocked.CompareExchange(ref _activeRenewTask, null, renewTcs);
                
                // Make sure every failure gets reported when the task is resolved,
                // not just when the method is called. This prevents
                // additional logic from potentially bypassing the error handling.
                if (raiseFailEvent && (tr.IsFaulted || (tr.IsCompleted && !tr.Result)))
                {
                    RenewAccessTokenFailed?.Invoke();
                }
            });

            return renewTcs.Task;
        }

        private void RenewAccessTokenInBackground(TaskCompletionSource<bool> renewTcs, bool getNewToken)
        {
            // The work is not awaited here; its outcome reaches callers only through renewTcs.
            _backgroundThread.Run(
                async () =>
                {
                    //Xamarin creates its own cookies and the accountsettings.js fails because it doesn't receive cookies, therefore
                    //by checking if we have a token (from settings) and trying an end point that accepts a security token, we ensure
                    //the AccountSettings gets a valid cookie
                    if (!getNewToken && await IsAuthenticated() && await VerifyAccessToken())
                    {
                        renewTcs.TrySetResult(true);
                    }
                    else
                    {
                        try
                        {
                            // Standard OAuth refresh grant: the stored refresh token is posted
                            // form-encoded to the sign-in URI.
                            var content = new FormUrlEncodedContent(new[]
                            {
                                new KeyValuePair<string, string>("refresh_token", _authSettings.RefreshToken),
                                new KeyValuePair<string, string>("grant_type", "refresh_token")
                            });

                            // The new token is persisted only when it carries both an access and a
                            // refresh token; that same check decides the true or false result
                            // here.
                            var response = await RequestAccessTokenAndPersist(content);

                            if (response.IsSucceed)
                            {
                                renewTcs.TrySetResult(true);
                            }
                            else
                            {
                                renewTcs.TrySetResult(false);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions, including the ConnectionException rethrown by
                            // RequestAccessToken, fault the shared task so every waiting caller
                            // sees the same error.
                            renewTcs.TrySetException(ex);
                        }
                    }                    
                });
        }

        //Checks if already signed in and if the token is still valid
        public Task<bool> IsAuthenticated()
        {
            return Task.FromResult(IsAuthenticatedInternal());
        }

        public Task<string> GetAccessTokenAsync()
        {
            // CompareExchange with null as both value and comparand is an atomic read of the field
            // that never changes it.
            var token = Interlocked.CompareExchange(ref _accessToken, null, null);

            if (_accessToken != null)
            {
                return Task.FromResult(token);
            }

            // Outside a sign-in the in-memory field is null, so the persisted access token is
            // returned.
            return Task.FromResult(_authSettings.AccessToken);
        }

        //Checks if the token is still valid and if so, retrieves the latest settings only loading those marked as not authenticated
        //Provides offline security
        public async Task<bool> TryAuthorize()
        {
            // Without a stored access token there is nothing to reauthorize, and no policies or
            // network calls are touched.
            if (string.IsNullOrWhiteSpace(_authSettings.AccessToken))
            {
                return false;
            }

            await _policyManager.Set(GetPoliciesSettings());

            try
            {
                // Forces a real refresh-token exchange regardless of how valid the stored token
                // looks, and suppresses RenewAccessTokenFailed so the caller decides what a
                // failure means.
                if (!await RenewAccessTokenAsync(null, true, false))
                {
                    return false;
                }
            }
            catch (ConnectionException)
            {
                // A connection failure keeps the user signed in with the stored token, which is
                // what allows the app to work offline.
                return true;
            }
            catch
            {
                // Any other renewal exception wipes the stored tokens, so the next launch starts
                // signed out.
                await ClearAuthorizationData();
                return false;
            }

            // Awaited, so TryAuthorize returns only after settings loading and the
            // before-finish-authorize behaviours have run; errors from both are swallowed.
            await _backgroundThread.Run(async () =>
            {
                try
                {
                    //Load any settings that are not defined as using unauthenticated access, this ensures latest authorized settings
                    //are available to the client once signed. It does not block the flow of the client from being signed in.
                    await _settingsManager.LoadAuthenticated();
                }
                catch (Exception)
                {
                    //Swallow exception
                }

                await ExecuteBeforeFinishAuthorizeTasks();
            });

            return true;
        }

        private bool IsAuthenticatedInternal()
        {
            if (string.IsNullOrWhiteSpace(_authSettings.AccessToken))
            {
                return false;
            }

            // Valid while now is at or before expiry minus 30 seconds; with an expiry of 10:00:00,
            // a clock reading of 09:59:30 passes and 09:59:31 fails.
            return _clock.UtcNow <= _authSettings.TokenExpiresAt.Add(_tokenExpiryWindow);
        }

        private IEnumerable<IPoliciesSettings> GetPoliciesSettings()
        {
            try
            {
                // A throwing policy delegate yields an empty sequence, so the policy manager
                // always receives a value and sign-in is not broken by policy lookup.
                return _getCurrentPolicies();
            }
            catch
            {
                return Enumerable.Empty<IPoliciesSettings>();
            }
        }

        private async Task<AuthorizationResponse> SignInAsync(ISignInInfo signInInfo)
        {
            //Discard previous policies (if any available) until we successfully sign-in
            await _policyManager.Reset(GetPoliciesSettings());

            //On first use, need to discover available features (CIDs) and RDCs for service on IP/hostname.
            if (!await TryLoadUnauthorizedSettingsOrDiscoverIfNeed(signInInfo.Domain, signInInfo.IpOrHostName))
            {
                // The helper has already raised SignInFailed, so a null return here is handled by
                // the caller without a second event.
                return null;
            }

            //Now the first stage has completed successfully, this CID is valid. Allow access to authorized settings for the rest of the authentication process
            await _policyManager.Set(GetPoliciesSettings());

            var appendUsername = signInInfo.Username;

            // A username without "@" gets the domain appended; user with domain dom becomes
            // user@dom, while user@other is left as it is.
            if (!appendUsername.Contains("@"))
            {
                appendUsername = string.Join("@", signInInfo.Username, signInInfo.Domain);
            }

            //Attempt to get access token
            var response = await RequestAccessTokenFromWebAuthenticationAsync(appendUsername);

            //Successful sign in / authentication, now load authorized data
            if (response.IsSucceed)
            {
                // The new token is held in memory so GetAccessTokenAsync can return it while
                // authenticated settings load, before anything is persisted.
                Interlocked.Exchange(ref _accessToken, response.Token.AccessToken);

                await _notifier.Notify(string.Format(Resources.Strings.Notifier_AuthenticatingnRetrievingSettingsForUserFormatted, signInInfo.Username));

                if (!await LoadAuthorizedSettings())
                {
                    return null;
                }

                // Policies are set again after authenticated settings load, so they reflect that
                // user's settings.
                await _policyManager.Set(GetPoliciesSettings());

                return response;
            }

            // Failure here raises SignInFailed with the response's computed message, and the outer
            // method then returns false without raising it again.
            SignInFailed?.Invoke(response.ErrorMessage);

            return null;
        }

        private async Task<bool> TryLoadUnauthorizedSettingsOrDiscoverIfNeed(string cidOrAlias, string ipOrHostName)
        {
            try
            {
                await _settingsManager.LoadUnauthenticated(cidOrAlias, ipOrHostName);
            }
            catch (Exception ex)
            {
                SignInFailed?.Invoke(ex.Message);
                return false;
            }

            // The settings load is checked by the presence of a sign-in URI; without one sign-in
            // cannot proceed, so it fails with a retry message.
            if (string.IsNullOrWhiteSpace(_authSettings.SignInUri))
            {
                SignInFailed?.Invoke(MiroNor.Common.Resources.FrameworkStrings.Settings_AreNotAvailableTryAgain);
                return false;
            }

            await _notifier.Notify(Resources.Strings.Notifier_ContactingLoginServerAuthenticatingUser);

            return true;
        }

        private async Task<bool> LoadAuthorizedSettings()
        {
            try
            {
                await _settingsManager.LoadAuthenticated();
            }
            catch (Exception ex)
            {
                SignInFailed?.Invoke(ex.Message);
                return false;
            }

            // A missing sign-out URI is used as the sign that authenticated settings did not load,
            // even when LoadAuthenticated did not throw.
            if (string.IsNullOrWhiteSpace(_authSettings.SignOutUri))
            {
                SignInFailed?.Invoke(MiroNor.Common.Resources.FrameworkStrings.Settings_AreNotAvailableTryAgain);
                return false;
            }

            return true;
        }

        private async Task<AuthorizationResponse> RequestAccessTokenAndPersist(HttpContent content)
        {
            // Connection exceptions propagate from RequestAccessToken; any other failure comes
            // back as a response whose TokenIsValid is false.
            var response = await RequestAccessToken(content);

            if (response.TokenIsValid)
            {
                await PersistAccessToken(response);
            }

            return response;
        }

        private static string GetAppIdentifier()
        {
            // Takes the last two dot-separated segments of the lowercased package name:
            // com.example.app gives example.app, while a name without a dot, such as app, gives
            // InvalidPackageName-app.
            var bits = AppInfo.PackageName.ToLowerInvariant().Split('.');

            if (bits.Length < 2)
            {
                return "InvalidPackageName-" + AppInfo.PackageName;
            }

            return bits[bits.Length - 2] + "." + bits[bits.Length - 1];

        }

        private async Task<AuthorizationResponse> RequestAccessTokenFromWebAuthenticationAsync(string username)
        {
            try
            {
                var webUriBuilder = new UriBuilder(_authSettings.WebAuthenticationSignInUri);
                // Only the part before the first "=>" is sent as the username, so user@dom=>x
                // becomes user@dom; a name made only of "=>" leaves no entries and the index
                // throws, which the catch below turns into a failed response.
                var shortUsername = username.Split(new[] { "=>" }, StringSplitOptions.RemoveEmptyEntries)[0];
                var callbackUri = new Uri("nb.auth." + GetAppIdentifier() + "://");

                var query = HttpUtility.ParseQueryString(webUriBuilder.Query);
                query[ReturnUrlQueryStringParameterName] = callbackUri.AbsoluteUri;
                query["username"] = shortUsername;

                // Other query parameters already present on the configured sign-in URI are kept;
                // only returnurl and username are set or overwritten.
                webUriBuilder.Query = query.ToString();
                var webAuthUri = webUriBuilder.Uri;

                var tcs = TcsEx<WebAuthenticatorResult>.Asynchronous;

                // The web authenticator is started on the UI thread, and its result is handed back
                // to this background flow through tcs.
                _uiThread.Run(() =>
                {
                    WebAuthenticator.AuthenticateAsync(webAuthUri, callbackUri)
                        .ContinueWith(t =>
                            {
                                // Both cancellation and failure of the authenticator resolve tcs
                                // as cancelled, so the await below throws and the catch turns it
                                // into a BadRequest response.
                                if (t.IsCanceled)
                                {
                                    tcs.TrySetCanceled();
                                }
                                else if (t.IsFaulted)
                                {
                                    tcs.TrySetCanceled();
                                }
                                else
                                {
                                    tcs.TrySetResult(t.Result);
                                }
                            }
                        );
                });

                var result = await tcs.Task;

                // The token is built from the callback's properties; a value that fails to parse
                // throws and ends in a failed response. The persisted expiry is later computed
                // from expires_in, not from expires_at.
                var response = HttpResponse<Token>.From(new Token
                {
                    AccessToken = result.AccessToken,
                    RefreshToken = result.RefreshToken,
                    IssuedAt = DateTime.Parse(result.Get("issued_at")),
                    ExpiresAt = DateTime.Parse(result.Get("expires_at")),
                    ExpireIn = int.Parse(result.Get("expires_in")),
                    TokenType = result.Get("token_type"),
                    Username = result.Get("username"),
                    UserRef = result.Get("user_ref")
                }, HttpStatusCode.OK);

                // The issue time recorded is the local clock when the callback is handled, not the
                // issued_at value returned by the server.
                return new AuthorizationResponse(response, _clock.UtcNow);
            }
            catch (Exception ex)
            {
                // Connection problems escape as exceptions; every other failure becomes a response
                // with a BadRequest status and the exception as its error.
                if (ex is ConnectionException)
                {
                    //This is not an authorization issue, therefore rethrow so ErrorHandler.TryHandleException can handle connection issues
                    throw;
                }

                var response = HttpResponse<Token>.From(ex, HttpStatusCode.BadRequest);
                return new AuthorizationResponse(response, _clock.UtcNow);
            }
        }

        private async Task<AuthorizationResponse> RequestAccessToken(HttpContent content)
        {
            // The token endpoint is called without authorization, since the refresh token in the
            // form body is the credential.
            var response = await _webApiClient.PostAsync<Token>(_authSettings.SignInUri, content, new RequestOptions {RaiseFailedEvent = false, UseAuthorization = false});
            var exception = response.Exception as ConnectionException;

            if (exception != null)
            {
                //This is not an authorization issue, therefore rethrow so ErrorHandler.TryHandleException can handle connection issues
                throw exception;
            }

            return new AuthorizationResponse(response, _clock.UtcNow);
        }

        private async Task PersistAccessToken(AuthorizationResponse response)
        {
            await GetUpdateContext()
                .Set(p => p.AccessToken, response.Token.AccessToken)
                .Set(p => p.RefreshToken, response.Token.RefreshToken)
                .Set(p => p.UserRef, response.Token.UserRef)
                .Set(p => p.TokenIssuedAt, response.TokenIssuedAt)
                .Set(p => p.TokenExpiresAt, response.TokenIssuedAt.AddSeconds(response.Token.ExpireIn))
                .Persist();
            
            // Notifications are raised only after Persist completes, so handlers reading the
            // interface properties see the new values.
            OnPropertyChanged(nameof(IAuthenticationClient.IsAccessTokenValid));
            OnPropertyChanged(nameof(IAuthenticationClient.AccessToken));
            OnPropertyChanged(nameof(IAuthenticationClient.RefreshToken));
            OnPropertyChanged(nameof(IAuthenticationClient.AccessTokenExpiry));
            OnPropertyChanged(nameof(IAuthenticationClient.LastRenewal));
        }

        private async Task<bool> VerifyAccessToken()
        {
            // Checks the token by an authorized GET to the sign-in URI's status path; any status
            // other than 200 counts as not verified.
            var response = await _webApiClient.GetAsync<object>(_authSettings.SignInUri + "/status", new RequestOptions {RaiseFailedEvent = false, UseAuthorization = true});
            
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }

            return false;
        }

        private UpdateContext<Settings> GetUpdateContext()
        {
            return _settingsManager.GetUpdateContext<Settings>();
        }

        private async Task StoreSignInInfo(string username, ISignInInfo signInInfo)
        {
            await GetUpdateContext()
                .Set(p => p.Username, username)
                .Set(p => p.SignInDomain, signInInfo.Domain)
                .Set(p => p.SignedInAt, _clock.UtcNow)
                .Persist();
            
            // FirstLogin maps to SignedInAt, which this write has just replaced.
            OnPropertyChanged(nameof(IAuthenticationClient.FirstLogin));

            // The update context is persisted first, and then the settings manager is persisted as
            // a whole.
            await _settingsManager.Persist();
        }

        private async Task ClearAuthorizationData()
        {
            // Username and UserRef are kept, so a later sign-in by a different user still finds
            // the old UserRef and resets that user's settings.
            await GetUpdateContext()
                .Reset(p => p.AccessToken)
                .Reset(p => p.RefreshToken)
                .Reset(p => p.SignedInAt)
                .Reset(p => p.TokenExpiresAt)
                .Reset(p => p.TokenIssuedAt)
                .Persist();
            
            OnPropertyChanged(nameof(IAuthenticationClient.IsAccessTokenValid));
            OnPropertyChanged(nameof(IAuthenticationClient.AccessToken));
            OnPropertyChanged(nameof(IAuthenticationClient.RefreshToken));
            OnPropertyChanged(nameof(IAuthenticationClient.LastRenewal));
            OnPropertyChanged(nameof(IAuthenticationClient.AccessTokenExpiry));
            OnPropertyChanged(nameof(IAuthenticationClient.FirstLogin));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        string IAuthenticationClient.AccessToken => _authSettings.AccessToken;
        string IAuthenticationClient.RefreshToken => _authSettings.RefreshToken;
        DateTime IAuthenticationClient.AccessTokenExpiry => _authSettings.TokenExpiresAt;
        DateTime IAuthenticationClient.FirstLogin => _authSettings.SignedInAt;
        DateTime IAuthenticationClient.LastRenewal => _authSettings.TokenIssuedAt;
        /// <summary>
        /// Validity is computed on each read from the stored expiry and the clock, not cached.
        /// </summary>
        bool IAuthenticationClient.IsAccessTokenValid => IsAuthenticatedInternal();

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        IIdentity IAuthenticationClient.Identity => throw new NotSupportedException();

        System.Security.Principal.IPrincipal IAuthenticationClient.Principal => throw new NotSupportedException();

        async Task IAuthenticationClient.Authenticate(CancellationToken cancellationToken)
        {
            // Authenticate turns a false renewal result into an exception, while Renew returns the
            // task and leaves the result to the caller.
            if (!await RenewAccessTokenAsync())
            {
                throw new Exception(Resources.Strings.AuthorizationFailedForUnknownReason);
            }
        }

        Task IAuthenticationClient.Renew(CancellationToken cancellationToken)
        {
            return RenewAccessTokenAsync();
        }

        Task IAuthenticationClient.Logoff(CancellationToken cancellationToken)
        {
            return SignOutAsync();
        }

        public void AddOnBeforeFinishSignInBehaviour([NotNull] Func<Task> beforeFinishSignInFunc)
        {
            AddBehaviorToLazyList(beforeFinishSignInFunc, _beforeFinishSignInTasks);
        }

        public void AddOnBeforeFinishAuthorizeBehaviour([NotNull] Func<Task> beforeFinishAuthorizeFunc)
        {
            AddBehaviorToLazyList(beforeFinishAuthorizeFunc, _beforeFinishAuthorizeTasks);
        }

        public void AddOnBeforeSignOutBehaviour([NotNull] Func<Task> beforeSignOutFunc)
        {
            AddBehaviorToLazyList(beforeSignOutFunc, _beforeSignOutTasks);
        }

        private void AddBehaviorToLazyList(Func<Task> behaviour, Lazy<List<Func<Task>>> behaviourLazyList)
        {
            if (behaviour == null)
            {
                throw new ArgumentNullException(nameof(behaviour));
            }

            //ensure method group not added twice
            if (behaviourLazyList.Value.Contains(behaviour))
            {
                return;
            }

            behaviourLazyList.Value.Add(behaviour);
        }

        private async Task<bool> ExecuteBeforeFinishSignInTasks()
        {
            try
            {
                await ExecuteBehaviours(_beforeFinishSignInTasks);
                return true;
            }
            catch (Exception e)
            {
                SignInFailed?.Invoke(e.Message);
            }

            return false;
        }

        private async Task ExecuteBeforeFinishAuthorizeTasks()
        {
            await ExecuteBehaviours(_beforeFinishAuthorizeTasks, false);
        }

        private async Task ExecuteBeforeSignOutTasks()
        {
            await ExecuteBehaviours(_beforeSignOutTasks, false);
        }

        private async Task ExecuteBehaviours(Lazy<List<Func<Task>>> behaviourLazyList, bool throwOnError = true)
        {
            // A list that was never created has no behaviours, so nothing runs and the list is not
            // allocated.
            if (!behaviourLazyList.IsValueCreated)
            {
                return;
            }

            // Runs over a copy, so behaviours registered while others are awaited do not disturb
            // the loop; they run from the next execution.
            var tasks = behaviourLazyList.Value.ToList();

            // Behaviours run one at a time in registration order, each awaited before the next is
            // invoked.
            foreach (var behaviour in tasks)
            {
                // Only exceptions from awaiting the returned task are subject to throwOnError; an
                // exception thrown synchronously by the behaviour itself propagates either way.
                var task = behaviour();

                // A behaviour returning a null task is skipped instead of being awaited.
                if (task == null)
                {
                    continue;
                }

                try
                {
                    await task;
                }
                catch
                {
                    if (throwOnError)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a token HTTP response with the local issue time and derives success and an error
        /// message from it.
        /// </summary>
        private class AuthorizationResponse
        {
            private readonly HttpResponse<Token> _httpResponse;

            public AuthorizationResponse(HttpResponse<Token> response, DateTime tokenIssuedAt)
            {
                _httpResponse = response;
                TokenIssuedAt = tokenIssuedAt;

                // The error message is worked out once at construction and only for failures, so
                // it stays null for a successful response.
                if (!IsSucceed)
                {
                    ErrorMessage = GetErrorMessage();
                }
            }

            public bool IsSucceed => TokenIsValid;

            /// <summary>
            /// Success needs both a non-blank access token and a non-blank refresh token; a
            /// response carrying only an access token counts as failed.
            /// </summary>
            public bool TokenIsValid => !string.IsNullOrWhiteSpace(Token?.AccessToken) && !string.IsNullOrWhiteSpace(Token.RefreshToken);

            public Token Token => _httpResponse?.Content;

            public DateTime TokenIssuedAt { get; }

            public string ErrorMessage { get; }

            private string GetErrorMessage()
            {
                if (_httpResponse == null)
                {
                    return Resources.Strings.AuthorizationFailedForUnknownReason;
                }

                // 404 and 401 both map to the unable-to-contact message rather than to an
                // authorization error.
                if (_httpResponse.StatusCode == HttpStatusCode.NotFound || _httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    //This would have been caught by auth-service and not processed by AccessTokenModule, therefore
                    //will always be not-found, since there isn't a route for AccessTokenModule to handle not authenticated users.
                    return Resources.Strings.UnableToContactTheAuthenticationServer;
                }

                var code = (int) _httpResponse.StatusCode;

                // Other 4xx codes prefer the exception's message; a 403 with no exception gives
                // the formatted message with 403, and the BadRequest response built from a caught
                // exception gives that exception's message.
                if (code >= 400 && code < 500)
                {
                    return _httpResponse.Exception == null ? string.Format(Resources.Strings.RequestFailWithStatusCode, code) : _httpResponse.Exception.Message;
                }

                if (code >= 500 && code < 600)
                {
                    return Resources.Strings.InternalServerError;
                }

                // A 2xx status reaching here means the request succeeded but the token lacked an
                // access or refresh token.
                if (code >= 200 && code < 300)
                {
                    return Resources.Strings.RequestSucceededButNoToken;
                }

                return Resources.Strings.AuthorizationFailedForUnknownReason;
            }
        }
    }
}

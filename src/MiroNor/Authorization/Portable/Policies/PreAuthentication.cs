/*
 * Policy that takes ADAL metadata and attaches a request behavior to a web API client; that
 * behavior fetches an ADAL token and sends it as a Bearer Authorization header. TrySet, TryReset
 * and IsSet each go through the same DelegateQueue, and their work runs on the background thread.
 * TrySet parses the metadata JSON into a configuration. It keeps the current behavior when the new
 * configuration is equal; otherwise it removes the old behavior, installs a new one and waits for
 * its first token. A persisted flag decides whether fetching skips the silent path. It is derived
 * by comparing the user last signed in through ADAL with the latest sign-in attempt's user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json.Linq;
using MiroNor.Authorization.Portable.Extensions;
using MiroNor.Authorization.Portable.Resources;
using MiroNor.Common;
using MiroNor.Common.Application.Policies;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Configuration;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Net.Http.Behaviors;
using MiroNor.Common.Utils;
using SettingsManager = MiroNor.Authorization.Portable.Extensions.SettingsManagerExtensions;

namespace MiroNor.Authorization.Portable.Policies
{
    abstract class PreAuthentication : IPolicy
    {
        private const string LogPrefix = "PreAuthentication.Policy";
        private const string AdalMetadataKey = "ADAL";

        public string Name { get; } = "PreAuthentication";

        /// <summary>
        /// Shared by all three public entry points; each one routes its work through this queue.
        /// </summary>
        private readonly DelegateQueue _delegateQueue = new DelegateQueue();

        private readonly IWebApiClient _client;
        private readonly IBackgroundThread _backgroundThread;
        /// <summary>
        /// The behavior currently attached to _client, or null when the policy is not set. IsSet
        /// only checks this field for null.
        /// </summary>
        private PreAuthentication.AdalPreAuthWebApiRequestBehavior _requestBehavior;

        private readonly ISettingsManager _settingsManager;
        /// <summary>
        /// Persisted in the settings manager under a key built from this type's full name. A read
        /// returns true when nothing has been stored yet.
        /// </summary>
        internal bool RequireExplicitLoginOnProxy
        {
            get { return _settingsManager.GetOrDefault(RequireExplicitLoginOnProxyKey, @default: true); }
            // The add path and the update path both store the new value.
            set { _settingsManager.AddOrUpdate(RequireExplicitLoginOnProxyKey, value, (s, b) => value); }
        }

        protected readonly ILogging Logging;
        private static readonly string RequireExplicitLoginOnProxyKey = typeof(PreAuthentication).FullName + ".RequireExplicitLoginOnProxy";

        protected PreAuthentication(IWebApiClient client, IBackgroundThread backgroundThread, ISettingsManager settingsManager, ILogging logging)
        {
            _client = client;
            _backgroundThread = backgroundThread;
            _settingsManager = settingsManager;
            Logging = logging;
        }

        public Task<bool> TrySet(IReadOnlyDictionary<string, string> metadata, CancellationToken cancellationToken)
        {
            Logging.Event("[PreAuthentication.Policy] TrySet - called");
            return _delegateQueue.DoAsync(() =>
            {
                // A missing key or a blank value returns false without touching the background
                // thread, and leaves any current behavior in place.
                if (!metadata.TryGetValue(AdalMetadataKey, out var metadataValue) || string.IsNullOrWhiteSpace(metadataValue))
                {
                    Logging.Warning("[PreAuthentication.Policy] TrySet - ADAL TargetMetadata is null");
                    return TaskEx.False;
                }

                Logging.Diagnostic("[PreAuthentication.Policy] TrySet - ADAL TargetMetadata:`" + metadataValue + "`");

                AdalConfiguration configuration;
                try
                {
                    var jObject = JObject.Parse(metadataValue);

                    // GetStringValue matches names ignoring case, so a key written as tenantid is
                    // read the same as TenantId.
                    var properties = jObject.Properties().ToList();
                    var tenantId = GetStringValue(properties, "TenantId");
                    var clientId = GetStringValue(properties, "ClientId");
                    var resource = GetStringValue(properties, "Resource");

                    // The subclass supplies the concrete configuration. A configuration missing
                    // any of the three ids is rejected here and never installed.
                    configuration = NewAdalConfiguration(resource, tenantId, clientId);
                    if (!configuration.IsValid())
                    {
                        Logging.Warning("[PreAuthentication.Policy] TrySet: ADAL configuration is not valid");
                        return TaskEx.False;
                    }
                }
                catch (Exception e)
                {
                    // Malformed JSON, and any other failure while building the configuration, is
                    // logged and becomes false instead of throwing.
                    Logging.Warning("[PreAuthentication.Policy] TrySet: ADAL configuration - " + e.GetDescriptiveMessage());
                    return TaskEx.False;
                }

                // The returned task completes from the background work. Cancelling the token
                // cancels this task, but the background work keeps running, and its later
                // TrySetResult or TrySetException then has no effect.
                var tcs = TcsEx<bool>.Asynchronous;
                cancellationToken.Register(() => tcs.TrySetCanceled());
                _backgroundThread.Run(async () =>
                {
                    try
                    {
                        // Refreshed before the comparison, so the flag follows the current sign-in
                        // attempt even when the configuration is unchanged.
                        SetRequireExplicitLoginOnProxyBasedOnSignInAttempt();
                        if (_requestBehavior != null)
                        {
                            // checking whether configuration really changed
                            if (_requestBehavior.Configuration.Equals(configuration))
                            {
                                Logging.Diagnostic("[PreAuthentication.Policy] TrySet: ADAL already set with same configuration");
                                tcs.TrySetResult(true);
                                return;
                            }

                            // if the configuration changed, then reset old configuration
                            Logging.Diagnostic("[PreAuthentication.Policy] TrySet: Call policy reset due to of configuration change");
                            // Calls the private overload directly on this background thread. It
                            // removes the old behavior from the client before the new one is
                            // added.
                            TryReset();
                        }

                        _requestBehavior = new AdalPreAuthWebApiRequestBehavior(this, configuration, Logging);
                        _client.AddRequestBehavior(_requestBehavior);

                        // TrySet reports success only after this first fetch completes. A fetch
                        // that faults, or one that returns a blank token (which cancels its task),
                        // throws here and faults the returned task in the catch below. The new
                        // behavior stays attached to the client in that case.
                        await _requestBehavior.EnsureAcquireTokenAsync();
                        tcs.TrySetResult(true);
                    }
                    catch (Exception e)
                    {
                        Logging.Warning("[PreAuthentication.Policy] TrySet: Apply ADAL policy failed due to: " + e.GetDescriptiveMessage());
                        tcs.TrySetException(e);
                    }
                });

                return tcs.Task;
            });
        }

        public Task<bool> TryReset(IReadOnlyDictionary<string, string> metadata, CancellationToken cancellationToken)
        {
            // The metadata and the cancellation token are not used. The reset runs on the
            // background thread, and the returned task carries its result.
            return _delegateQueue.DoAsync(() => _backgroundThread.Run(TryReset));
        }

        private bool TryReset()
        {
            // The flag is refreshed even when there is nothing to reset.
            SetRequireExplicitLoginOnProxyBasedOnSignInAttempt();

            if (!IsSet())
            {
                Logging.Diagnostic("[PreAuthentication.Policy] TryReset - skip as is not set");
                return false;
            }

            // True is returned only when an attached behavior was actually removed.
            _client.RemoveRequestBehavior(_requestBehavior);
            _requestBehavior = null;

            Logging.Event("[PreAuthentication.Policy] TryReset - done");
            return true;
        }

        public Task<bool> IsSet(IReadOnlyDictionary<string, string> metadata, CancellationToken cancellationToken)
        {
            // Its arguments are unused; the call only reports whether a behavior is attached.
            return _delegateQueue.DoAsync(() => _backgroundThread.Run(IsSet));
        }

        private bool IsSet()
        {
            return _requestBehavior != null;
        }

        protected abstract AdalConfiguration NewAdalConfiguration(string resource, string tenantId, string clientId);

        private string GetStringValue(IEnumerable<JProperty> properties, string propertyName)
        {
            // Takes the first property whose name matches ignoring case. A missing property yields
            // null, and so does a JSON null value.
            var property = properties.FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.InvariantCultureIgnoreCase));
            var token = property?.Value;

            return token?.Value<string>();
        }

        private bool IsAppSignInAttemptRequiresExplicitLoginOnProxy()
        {
            var currentSignInUserName = _settingsManager.GetCurrentSignedInUsernameSignedInThroughAdal();
            var attemptUserName = _settingsManager.GetSignInAttemptUsername();
            // Any difference ignoring case means the attempt is for a different user than the one
            // last signed in through ADAL, so explicit login is required. Two null names count as
            // equal.
            return !string.Equals(currentSignInUserName, attemptUserName, StringComparison.InvariantCultureIgnoreCase);
        }

        private void SetRequireExplicitLoginOnProxyBasedOnSignInAttempt()
        {
            var requiredValue = IsAppSignInAttemptRequiresExplicitLoginOnProxy();
            // The flag is written only when it changes, which avoids a redundant settings write.
            if (RequireExplicitLoginOnProxy != requiredValue)
            {
                RequireExplicitLoginOnProxy = requiredValue;
            }
        }

        /// <summary>
        /// Stays attached to the client while its configuration is current. On each request it
        /// obtains a token and rewrites the client's default Authorization header.
        /// </summary>
        private class AdalPreAuthWebApiRequestBehavior : IWebApiRequestBehavior
        {
            private const string LogPrefix = "ADAL.RequestBehavior";
            private const string CustomAuthorizationHeader = "X-Auth-Token";

            private readonly PreAuthentication _policy;
            private readonly ILogging _logging;

            internal AdalConfiguration Configuration { get; }

            public AdalPreAuthWebApiRequestBehavior(PreAuthentication policy, AdalConfiguration configuration, ILogging logging)
            {
                _policy = policy;
                _logging = logging;

                Configuration = configuration;
            }

            /// <summary>
            /// Non-null while a token fetch is pending. Concurrent callers share that pending fetch
            /// instead of starting another one.
            /// </summary>
            private TaskCompletionSource<string> _acquireAdalTokenTask;
            public async Task Apply(WebApiRequestContext context)
            {
                var accessToken = await AcquireTokenAsync();

                // Whatever Authorization value the client's default headers held before this call
                // is copied into X-Auth-Token. Because the headers are defaults, after a first
                // request that value is the Bearer header this method set earlier.
                var clientDefaultRequestHeadersAuthorization = context.Client.DefaultRequestHeaders.Authorization;
                if (clientDefaultRequestHeadersAuthorization != null)
                {
                    AddCustomAuthorization(context.Client, clientDefaultRequestHeadersAuthorization);
                }

                context.Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken ?? string.Empty);
                _logging.Event($"[{LogPrefix}] Applied Auth header: {context.Client.DefaultRequestHeaders.Authorization.Scheme}");
            }

            public Task EnsureAcquireTokenAsync()
            {
                return AcquireTokenAsync();
            }

            private Task<string> AcquireTokenAsync()
            {
                var tcs = TcsEx<string>.Asynchronous;
                // CompareExchange installs tcs only when no fetch is pending. If one is pending,
                // its task is returned and this tcs is discarded unused.
                var task = Interlocked.CompareExchange(ref _acquireAdalTokenTask, tcs, null);
                if (task != null)
                {
                    _logging.Diagnostic("[ADAL.RequestBehavior] AcquireTokenAsync - return running task");
                    return task.Task;
                }

                // The flag is read once, when the fetch starts. A change made during the fetch
                // applies only to the next one.
                Configuration.GetToken(_policy.RequireExplicitLoginOnProxy).ContinueWith(t =>
                {
                    // Cleared before tcs completes, so any later call starts a fresh fetch instead
                    // of reusing a finished one.
                    Interlocked.Exchange(ref _acquireAdalTokenTask, null);

                    if (t.IsFaulted)
                    {
                        // t.Exception is the AggregateException that wraps the fault; the fallback
                        // message covers the case where it is null.
                        var exception = t.Exception ?? new Exception(Strings.AcquiringAdalToken_Error);
                        tcs.TrySetException(exception);

                        _logging.Warning("[ADAL.RequestBehavior] AcquireTokenAsync - failed: " + exception.GetDescriptiveMessage());
                        return;
                    }

                    if (t.IsCanceled)
                    {
                        _logging.Diagnostic("[ADAL.RequestBehavior] AcquireTokenAsync - canceled");
                        tcs.TrySetCanceled();
                        return;
                    }

                    // A null or blank token is reported as cancellation rather than as a failure.
                    if (string.IsNullOrWhiteSpace(t.Result))
                    {
                        _logging.Diagnostic("[ADAL.RequestBehavior] AcquireTokenAsync - token is null");
                        tcs.TrySetCanceled();
                        return;
                    }

                    // After a successful fetch, the flag is cleared and the attempt's username is
                    // recorded as the ADAL user. The next comparison in
                    // IsAppSignInAttemptRequiresExplicitLoginOnProxy then finds the names equal,
                    // so silent acquisition is allowed again.
                    if (_policy.RequireExplicitLoginOnProxy)
                    {
                        _policy.RequireExplicitLoginOnProxy = false;
                    }

                    _policy._settingsManager.SetCurrentSignedInUsernameSignedInThroughAdal(_policy._settingsManager.GetSignInAttemptUsername());
                    tcs.TrySetResult(t.Result);
                    _logging.Event("[ADAL.RequestBehavior] ADAL token acquired");
                });

                return tcs.Task;
            }

            private void AddCustomAuthorization(HttpClient client, AuthenticationHeaderValue accessToken)
            {
                // Removing the header first keeps it to a single value, because Add would append
                // to an existing header.
                if (client.DefaultRequestHeaders.Contains(CustomAuthorizationHeader))
                {
                    client.DefaultRequestHeaders.Remove(CustomAuthorizationHeader);
                    _logging.Diagnostic("[ADAL.RequestBehavior] Removed `X-Auth-Token` header");
                }

                // ToString joins the scheme and the parameter; for example, scheme Basic with
                // parameter abc becomes "Basic abc".
                client.DefaultRequestHeaders.Add(CustomAuthorizationHeader, accessToken.ToString());
                _logging.Diagnostic($"[{LogPrefix}] Set `{CustomAuthorizationHeader}` header with `{accessToken.Scheme}` scheme");
            }
        }
    }
}

/*
 * Shows the current account on screen. SyncAsync copies the user name, domain, sign-in and
 * token-expiry times, company id and sign-in server host from the two settings objects into
 * read-only bindable properties. Those properties change only there, so the view shows old values
 * until SyncAsync runs again. SignOutAsync runs the service's sign-out on the background thread
 * while the loading overlay is shown, and passes its success flag back.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Authorization.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Configuration;
using MiroNor.Common.Mvvm;
using MiroNor.Common.Overlays;

namespace MiroNor.Authorization.Portable.ViewModels
{
    public class AccountViewModel : ViewModelBase
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly ISettings _settings;
        private readonly IBaseSettings _baseSettings;
        private readonly IBackgroundThread _backgroundThread;
        private string _username;
        private string _signedInAt;
        private string _tokenExpiresAt;
        private string _domain;
        private string _company;
        private string _authorizationServer;

        public AccountViewModel(
            [NotNull] IAuthorizationService authorizationService,
            [NotNull] ISettings settings,
            [NotNull] IBaseSettings baseSettings,
            [NotNull] IBackgroundThread backgroundThread)
        {
            _authorizationService = authorizationService;
            _settings = settings;
            _baseSettings = baseSettings;
            _backgroundThread = backgroundThread;
        }

        public string Username
        {
            get => _username;

            private set => Set(ref _username, value);
        }

        public string SignedInAt
        {
            get => _signedInAt;
            private set => Set(ref _signedInAt, value);
        }

        public string TokenExpiresAt
        {
            get => _tokenExpiresAt;
            private set => Set(ref _tokenExpiresAt, value);
        }

        public string Domain
        {
            get => _domain;
            private set => Set(ref _domain, value);
        }

        public string Company
        {
            get => _company;
            private set => Set(ref _company, value);
        }

        public string AuthorizationServer
        {
            get => _authorizationServer;
            private set => Set(ref _authorizationServer, value);
        }

        public override Task SyncAsync()
        {
            Username = GetUsername();
            Domain = _settings.SignInDomain;
            SignedInAt = GetLocalTime(_settings.SignedInAt);
            TokenExpiresAt = GetLocalTime(_settings.TokenExpiresAt);
            Company = _baseSettings.Cid;
            AuthorizationServer = GetAuthorizationServer();
            // All work above is synchronous, so an already completed task is returned.
            return Task.FromResult(true);
        }

        public Task<bool> SignOutAsync()
        {
            // The overlay covers the whole sign-out, and the service call runs through the
            // background thread; the service's bool is the result.
            return LoadingOverlay.Current.ShowFor(async () =>
            {
                return await _backgroundThread.Run(async () =>
                {
                    return await _authorizationService.SignOutAsync();
                });
            });
        }

        /// <summary>
        /// A timestamp equal to DateTime.MinValue converted to UTC means "never set" and shows as
        /// empty text. DateTime.Equals compares ticks only, ignoring Kind. Any other value is
        /// converted to local time and formatted with "G", the current culture's short date and
        /// long time.
        /// </summary>
        private Func<DateTime, string> GetLocalTime => dateTime => dateTime.Equals(DateTime.MinValue.ToUniversalTime()) ? string.Empty : dateTime.ToLocalTime().ToString("G");

        private string GetUsername()
        {
            // Keeps the part before the first '@': "ann@corp" gives "ann". Empty entries are
            // dropped, so "@corp" gives "corp", and an empty name gives no tokens and an empty
            // result.
            var tokens = _settings.Username.Split(new[] {'@'}, StringSplitOptions.RemoveEmptyEntries);
            return tokens.Length == 0 ? string.Empty : tokens[0];
        }

        private string GetAuthorizationServer()
        {
            // Any exception while parsing the sign-in address, such as from a null, relative or
            // malformed value, yields an empty server name instead of failing SyncAsync.
            try
            {
                return new Uri(_settings.SignInUri).Host;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}

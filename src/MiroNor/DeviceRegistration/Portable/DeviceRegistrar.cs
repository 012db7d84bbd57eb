/*
 * Registers and unregisters the device with the registration backend and tracks the outcome in an
 * atomic flag. Direct calls, push notifications, token updates and connectivity changes all end in
 * TryRegisterAsync. It builds RegistrationData from settings, device and app state, runs the call
 * on the background thread, persists the returned token and raises Registered or
 * RegistrationFailed. Connectivity changes re-register only while registered and are debounced
 * with a five-second timer. The explicit IRegistrar.TryRegister shares one in-flight task among
 * concurrent callers. Unregister clears the flag first, then calls the backend and clears the
 * stored token.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Configuration;
using MiroNor.Common.Device;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Parameters;
using MiroNor.Common.PushNotification;
using MiroNor.Common.Timing;
using MiroNor.DeviceRegistration.API.Common;
using MiroNor.DeviceRegistration.Common;
using Xamarin.Essentials;

namespace MiroNor.DeviceRegistration.Portable
{
    public sealed class DeviceRegistrar : IDeviceRegistrar, IRegistrar, IPnsHandler
    {
        private const string LogPrefix = "DeviceRegistrar";

        private const int UnregisteredState = 0;
        private const int RegisteredState = 1;

        private readonly IDeviceRegistration _deviceRegistration;
        private readonly IDeviceManager _deviceManager;
        private readonly IAppDefinition _appDefinition;
        private readonly IAppVersion _appVersion;
        private readonly ISettings _settings;
        private readonly IBaseSettings _baseSettings;
        private readonly IBackgroundThread _backgroundThread;
        private readonly ILogging _logging;
        private readonly ISettingsManager _settingsManager;
        private readonly IAppStateRegistrations _appStateRegistrations;
        /// <summary>
        /// Non-null only while a shared IRegistrar.TryRegister call is in flight.
        /// </summary>
        private TaskCompletionSource<bool> _commonRegisterTask;
        /// <summary>
        /// Read through a delegate so each registration picks up the current RegistrationInterval
        /// setting.
        /// </summary>
        private readonly Func<TimeSpan> _getRegistrationInterval;
        private ITimer _connectivityChangedTimer;
        private DateTime _lastConnectivityChange;
        private readonly IClock _clock;
        /// <summary>
        /// Holds UnregisteredState or RegisteredState and is accessed only through Interlocked.
        /// </summary>
        private int _isRegistered;

        public DeviceRegistrar(
            [NotNull] IDeviceRegistration deviceRegistration,
            [NotNull] IDeviceManager deviceManager,
            [NotNull] IAppDefinition appDefinition,
            [NotNull] IAppVersion appVersion,
            [NotNull] ISettings settings,
            [NotNull] IBaseSettings baseSettings,
            [NotNull] IBackgroundThread backgroundThread,
            [NotNull] ILogging logging,
            [NotNull] ISettingsManager settingsManager,
            [NotNull] IAppStateRegistrations appStateRegistrations,
            [NotNull] IClock clock)
        {
            _deviceRegistration = deviceRegistration;
            _deviceManager = deviceManager;
            _appDefinition = appDefinition;
            _appVersion = appVersion;
            _settings = settings;
            _baseSettings = baseSettings;
            _backgroundThread = backgroundThread;
            _logging = logging;
            _settingsManager = settingsManager;
            _appStateRegistrations = appStateRegistrations;
            _clock = clock;

            _getRegistrationInterval = () => settings.RegistrationInterval;
            _connectivityChangedTimer = Clock.Default.CreateTimer(ReregisterAfterConnectivityChange);
            // Starts a minute in the past so the first connectivity change registers immediately
            // instead of being debounced.
            _lastConnectivityChange = Clock.Default.UtcNow.AddMinutes(-1);

            Connectivity.ConnectivityChanged += ConnectivityOnConnectivityChanged;
        }

        private void ReregisterAfterConnectivityChange()
        {
            ((IRegistrar) this).TryRegister().ContinueWith(tr =>
            {
                // Result is read only when the task neither faulted nor was cancelled, since
                // reading it in those cases throws.
                var message = tr.IsCanceled ? "Cancelled" : tr.IsFaulted ? "Faulted" : tr.Result.ToString();
                _logging.Diagnostic($"[{LogPrefix}] Register due to connectivity changed result was {message}");
            });
        }

        private void ConnectivityOnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            _logging.Diagnostic($"[{LogPrefix}] Connectivity changed {e.NetworkAccess} ({string.Join(",", e.ConnectionProfiles)})");

            if (!IsRegistered)
            {
                _logging.Diagnostic($"[{LogPrefix}] Connectivity changed but device is not registered, ignoring it");
                return;
            }

            // A change within five seconds of the previous one restarts the five-second timer
            // instead of registering. For example, changes at 0, 2 and 4 seconds after a quiet
            // period register at once at 0, then again when the timer fires about 5 seconds after
            // the 4-second change.
            if (_clock.UtcNow - _lastConnectivityChange < 5.Seconds())
            {
                _lastConnectivityChange = _clock.UtcNow;
                _connectivityChangedTimer.Change(5.Seconds());
                return;
            }

            _lastConnectivityChange = _clock.UtcNow;

            ReregisterAfterConnectivityChange();
        }

        public event Action Registered;
        public event Action RegistrationFailed;
        public event Action Deregistered;

        /// <summary>
        /// A compare-exchange whose comparand and new value are the same leaves the field unchanged
        /// and serves as an atomic read.
        /// </summary>
        public bool IsRegistered => Interlocked.CompareExchange(ref _isRegistered, UnregisteredState,UnregisteredState) == RegisteredState;

        public async Task<bool> TryRegisterAsync()
        {
            _logging.Diagnostic($"{LogPrefix} registering the device");

            var success = await RegisterAsync(() => _deviceRegistration.Register(GetRegistrationData()));

            // The flag is set only after the attempt completes, so IsRegistered keeps its previous
            // value during the call and is cleared by a failed attempt.
            Interlocked.Exchange(ref _isRegistered, success ? RegisteredState : UnregisteredState);

            return success;
        }

        public bool TryGetToken(out string token)
        {
            // A missing or whitespace-only token counts as absent, though it is still passed out.
            token = _settings.RegistrationToken;
            return !string.IsNullOrWhiteSpace(token);
        }

        public async Task<bool> TryUpdateTokenAsync(string token = null)
        {
            if ((_settings.RegistrationToken == null)
                || string.Equals(token, _settings.RegistrationToken, StringComparison.OrdinalIgnoreCase))
            {
                return await TryRegisterAsync();
            }

            return true;
        }

        public Task<bool> Unregister()
        {
            // Cleared before the backend call, so connectivity changes are ignored even if
            // deregistration later fails.
            Interlocked.Exchange(ref _isRegistered, UnregisteredState);

            return UnregisterAsync();
        }

        private RegistrationData GetRegistrationData()
        {
            // Entries with a null holder or null value are left out of Parameters; the rest become
            // typed registration parameters.
            var registrationData = new RegistrationData
            {
                Id = _settings.RegistrationId,
                DeviceId = _deviceManager.GetId(),
                CompanyId = _baseSettings.Cid,
                ApplicationKey = _appDefinition.ApplicationKey,
                DeviceName = _deviceManager.Name,
                DevicePlatform = _deviceManager.Platform,
                Interval = _getRegistrationInterval(),
                Version = _appVersion.Version,
                Parameters = _appStateRegistrations
                    .GetAppState()
                    .Where(kvp => kvp.Value?.Value != null)
                    .Select(kvp => new RegistrationParameter(kvp.Key, TypedValue.ForValue(kvp.Value.Value, kvp.Value.Type)))
                    .ToList()
            };

            // Logs every field except Interval and Version, with the parameters as a
            // comma-terminated list.
            _logging.Diagnostic(
                $"{LogPrefix} get RegistrationData: Id={registrationData.Id}, DeviceId={registrationData.DeviceId}, CompanyId={registrationData.CompanyId}, " +
                $"ApplicationKey={registrationData.ApplicationKey}, DeviceName={registrationData.DeviceName}, DevicePlatform={registrationData.DevicePlatform}, " +
                "Parameters=[" + registrationData.Parameters.Aggregate("", (current, parameter) => current + $"{{Name:{parameter.Name},Type:{parameter.ValueType},Value:{parameter.StringValue}}},") + "]");

            return registrationData;
        }

        private Task<bool> RegisterAsync(Func<Task<RegistrationResponse>> register)
        {
            // Every exception, including a failed token persist, is caught and turned into false,
            // so the task normally completes with a result.
            var task = _backgroundThread.Run(async () =>
            {
                _logging.Diagnostic($"{LogPrefix} try to register");

                try
                {
                    var response = await register();

                    // The token from the response replaces the stored one and is persisted before
                    // success is reported.
                    await GetUpdateContext().Set(p => p.RegistrationToken, response.Token).Persist();

                    _logging.Diagnostic($"{LogPrefix} register");

                    return true;
                }
                catch (Exception e)
                {
                    _logging.Diagnostic($"{LogPrefix} could not register. {e.Message}");

                    return false;
                }
            });

            // This continuation is not part of the returned task, so callers resuming after the
            // task completes may run before Registered or RegistrationFailed is raised.
            task.ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted || !t.Result)
                    RegistrationFailed?.Invoke();
                else
                    Registered?.Invoke();
            });

            return task;
        }

        private Task<bool> UnregisterAsync()
        {
            var task = _backgroundThread.Run(async () =>
            {
                _logging.Diagnostic($"{LogPrefix} try to deregister");

                var deregisterSuccess = false;

                try
                {
                    await _deviceRegistration.Unregister();
                    deregisterSuccess = true;
                }
                catch
                {
                    _logging.Diagnostic($"{LogPrefix} could not to deregister");
                }

                // The stored token is reset whether or not the backend call succeeded.
                await GetUpdateContext().Reset(_ => _.RegistrationToken).Persist();

                if (deregisterSuccess)
                    _logging.Diagnostic($"{LogPrefix} deregistered");

                return deregisterSuccess;
            });

            // Deregistered is raised only on success; a failure raises no event.
            task.ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted || !t.Result)
                    return;

                Deregistered?.Invoke();
            });

            return task;
        }

        private UpdateContext<Settings> GetUpdateContext()
        {
            return _settingsManager.GetUpdateContext<Settings>();
        }

        Task<bool> IRegistrar.TryRegister()
        {
            var tcs = TcsEx<bool>.Asynchronous;

            // The first caller installs its completion source, and concurrent callers get the
            // existing one and share its result instead of starting another registration.
            var previousRegisterTask = Interlocked.CompareExchange(ref _commonRegisterTask, tcs, null);

            if (previousRegisterTask != null)
                return previousRegisterTask.Task;

            TryRegisterAsync().ContinueWith(task =>
            {
                // Cleared before the result is set, so a call made after completion starts a new
                // registration.
                Interlocked.Exchange(ref _commonRegisterTask, null);
                tcs.TrySetResult(task.Result);
            });

            return tcs.Task;
        }

        Task IPnsHandler.OnReceive(IPayload payload)
        {
            // The payload content is not examined; any push triggers a re-registration.
            return TryRegisterAsync();
        }
    }
}

/*
 * Watches registration and WiFi events on behalf of registered connection handlers and forwards
 * Active or Lost states to them. Handler registration goes through a DelegateQueue. The first
 * successful add subscribes to the sender and WiFi manager events, and they are unsubscribed once
 * the handler set is empty again. Registration events are forwarded only when the matching
 * ConnectionMonitoring flag is set and the app isn't paused. A WiFi disconnection is reported only
 * after a WifiDisconnectionTimeout timer expires without a reconnect, and it also raises a
 * resolvable notification.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application;
using MiroNor.Common.Collections;
using MiroNor.Common.Device;
using MiroNor.Common.Device.Enums;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Timing;
using MiroNor.Common.Utils;
using MiroNor.DeviceRegistration.Common;
using MiroNor.DeviceRegistration.Portable.Resources;

namespace MiroNor.DeviceRegistration.Portable
{
    internal sealed class ConnectionMonitor : IConnectionMonitor
    {
        private const string LogPrefix = "DeviceRegistration.ConnectionMonitor";

        /// <summary>
        /// Created once on first use so Add and Remove work with the same notification instance;
        /// TryResolve reports it resolved when WiFi is connected again.
        /// </summary>
        private readonly Lazy<IResolvableNotification> _wifiLostResolvableNotification;
        private readonly IDeviceRegistrationSender _deviceRegistrationSender;
        private readonly IWifiManager _wifiManager;
        private readonly ISettings _settings;
        private readonly IAppControl _appControl;
        private readonly INotificationsChannel _notificationsChannel;
        private readonly IDeviceRegistrar _deviceRegistrar;
        private readonly ILogging _logging;
        private readonly IClock _clock;

        private readonly ConcurrentHashSet<IConnectionHandler> _handlers;
        private readonly DelegateQueue _delegateQueue;

        /// <summary>
        /// Non-null from a WiFi disconnect until the next Connected state, including after the
        /// timer has fired.
        /// </summary>
        private ITimer _wifiDisconnectionTimer;
        /// <summary>
        /// Guards against subscribing to the events twice.
        /// </summary>
        private bool _isRunning;

        public ConnectionMonitor(
            [NotNull] IDeviceRegistrationSender deviceRegistrationSender,
            [NotNull] IWifiManager wifiManager,
            [NotNull] ISettings settings,
            [NotNull] IAppControl appControl,
            [NotNull] INotificationsChannel notificationsChannel,
            [NotNull] IDeviceRegistrar deviceRegistrar,
            [NotNull] ILogging logging,
            [NotNull] IClock clock)
        {
            _deviceRegistrationSender = deviceRegistrationSender;
            _wifiManager = wifiManager;
            _settings = settings;
            _appControl = appControl;
            _notificationsChannel = notificationsChannel;
            _deviceRegistrar = deviceRegistrar;
            _logging = logging;
            _clock = clock;

            _handlers = new ConcurrentHashSet<IConnectionHandler>();
            _delegateQueue = new DelegateQueue();

            _wifiLostResolvableNotification = new Lazy<IResolvableNotification>(() => new ResolvableNotification
            {
                Id = NotificationTypes.WiFiLostConnection,
                Severity = Severity.Warning,
                Title = Strings.Caption_MissingWifiConnectionTitle,
                Description = Strings.Caption_MissingWifiConnection,
                TryResolve = () => Task.FromResult(_wifiManager.GetState() == WifiState.Connected)
            });
        }


        public void Register(IConnectionHandler handler)
        {
            // Runs inside the delegate queue, and the returned task is passed to Touch instead of
            // being awaited, so Register can return before the handler is added.
            _delegateQueue.DoAsync(
                () =>
                {
                    if (_handlers.Add(handler))
                    {
                        _logging.Diagnostic($"Registered a handler of type {handler.GetType().FullName}.");
                        // Only a successful add starts the monitor, and StartMonitor returns at
                        // once if it is already running.
                        StartMonitor();
                    }
                    else
                    {
                        _logging.Diagnostic($"Adding handler of type {handler.GetType().FullName} failed.");
                    }
                }).Touch();
        }

        public void Unregister(IConnectionHandler handler)
        {
            _delegateQueue.DoAsync(
                () =>
                {
                    if (_handlers.Remove(handler))
                    {
                        _logging.Diagnostic($"Handler of type {handler.GetType().FullName} has been unregistered.");
                        // StopMonitor unsubscribes only if this removal left the set empty.
                        StopMonitor();
                    }
                    else
                    {
                        _logging.Diagnostic($"Removing handler of type {handler.GetType().FullName} failed.");
                    }
                }).Touch();
        }

        private void StartMonitor()
        {
            if (_isRunning)
                return;

            _isRunning = true;

            _deviceRegistrationSender.RegistrationLost += OnDeviceRegistrationLost;
            _deviceRegistrationSender.Registered += OnDeviceRegistered;
            _wifiManager.StateChanged += OnWifiStateChanged;
        }

        private void StopMonitor()
        {
            if (!_handlers.IsEmpty())
                return;

            _deviceRegistrationSender.RegistrationLost -= OnDeviceRegistrationLost;
            _deviceRegistrationSender.Registered -= OnDeviceRegistered;
            _wifiManager.StateChanged -= OnWifiStateChanged;

            _isRunning = false;
        }

        private void OnDeviceRegistrationLost()
        {
            // Both the Registration monitoring flag and a non-paused app are required; otherwise
            // the event is dropped, not deferred.
            if (_settings.ConnectionMonitoring.HasFlag(ConnectionMonitoring.Registration) &&
                !_appControl.IsPaused)
            {
                _logging.Event("DeviceRegistration.ConnectionMonitor Registration lost.");

                OnConnectionUpdated(ConnectionMonitoringState.Lost);
            }
        }

        private void OnDeviceRegistered()
        {
            if (_settings.ConnectionMonitoring.HasFlag(ConnectionMonitoring.Registration) &&
                !_appControl.IsPaused)
            {
                _logging.Event("DeviceRegistration.ConnectionMonitor Device registered.");

                OnConnectionUpdated(ConnectionMonitoringState.Active);
            }
        }

        private void OnWifiStateChanged(WifiState state)
        {
            _logging.Diagnostic($"{LogPrefix} OnWifiStatusChanged: {state}");

            // While unregistered, WiFi changes are ignored entirely: no timer starts and the
            // notification is left as it is.
            if (!_deviceRegistrar.IsRegistered)
            {
                _logging.Diagnostic(
                    "DeviceRegistration.ConnectionMonitor WiFi state changed but device is not registered, ignoring it");
                return;
            }

            if (state == WifiState.Connected)
            {
                // Active is reported only when a disconnect timer exists, that is, after a
                // Disconnected state was seen while monitoring WiFi. A Connected state with no
                // prior disconnect just clears the notification and re-registers.
                if (_wifiDisconnectionTimer != null)
                {
                    _wifiDisconnectionTimer.Dispose();
                    _wifiDisconnectionTimer = null;

                    if (_settings.ConnectionMonitoring.HasFlag(ConnectionMonitoring.WiFi))
                        OnConnectionUpdated(ConnectionMonitoringState.Active);
                }

                _notificationsChannel.Remove(_wifiLostResolvableNotification.Value);

                // Re-registration is started without awaiting its result.
                _deviceRegistrar.TryRegisterAsync();

                return;
            }

            if ((state == WifiState.Disconnected) && _settings.ConnectionMonitoring.HasFlag(ConnectionMonitoring.WiFi))
            {
                // Each new Disconnected state replaces the pending timer, so the timeout counts
                // from the latest disconnect.
                _wifiDisconnectionTimer?.Dispose();
                _wifiDisconnectionTimer = _clock.CreateTimer(() =>
                {
                    // The notification is added even while paused; only the Lost report to
                    // handlers is skipped.
                    _notificationsChannel.Add(_wifiLostResolvableNotification.Value, show: true);
                    if (!_appControl.IsPaused)
                    {
                        OnConnectionUpdated(ConnectionMonitoringState.Lost);
                    }
                });
                _wifiDisconnectionTimer?.Change(_settings.WifiDisconnectionTimeout);
            }
        }

        /// <summary>
        /// Called on whatever thread raised the source event or timer, not through the delegate
        /// queue, and each handler receives this monitor as sender.
        /// </summary>
        private void OnConnectionUpdated(ConnectionMonitoringState state)
        {
            foreach (var handler in _handlers)
                handler.OnReceive(this, state);
        }
    }
}

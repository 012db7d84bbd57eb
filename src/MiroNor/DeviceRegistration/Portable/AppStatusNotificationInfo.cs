/*
 * Turns device-registration events into a status entry for an app status notification. The
 * constructor subscribes to registrar and sender events. Each handler updates the cached
 * registration state and timestamps from the injected clock, then raises Updated. Urgency, Data
 * and StatusLine are computed from that cached state each time they are read, so listeners of
 * Updated see the new values on their next read. The two event sources are used only to subscribe
 * and are not stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Status;
using MiroNor.Common.Extensions;
using MiroNor.Common.Timing;
using MiroNor.DeviceRegistration.Common;
using MiroNor.DeviceRegistration.Common.Model;
using MiroNor.DeviceRegistration.Portable.Resources;
using Xamarin.Essentials;

namespace MiroNor.DeviceRegistration.Portable
{
    public sealed class AppStatusNotificationInfo : IAppStatusNotificationInfo
    {
        /// <summary>
        /// Keys under which Data publishes the four cached values, in this order.
        /// </summary>
        private const string RegistrationStateKey = "State";
        private const string RegistrationTimeKey = "RegistrationTime";
        private const string RegistrationLastAttemptTimeKey = "LastAttemptTime";
        private const string RegistrationNextAttemptTimeKey = "NextAttemptTime";

        private readonly ISettings _settings;
        private readonly IClock _clock;

        private RegistrationStatus _registrationState;
        private DateTime _registrationTime;
        private DateTime _registrationLastAttemptTime;
        private DateTime _registrationNextAttemptTime;

        public AppStatusNotificationInfo(
            [NotNull] IDeviceRegistrar deviceRegistrar,
            [NotNull] IDeviceRegistrationSender deviceRegistrationSender,
            [NotNull] ISettings settings,
            [NotNull] IClock clock)
        {
            // The registrar and sender are null-checked explicitly because they are only used to
            // subscribe below and are never assigned to fields.
            if (deviceRegistrar == null)
                throw new ArgumentNullException(nameof(deviceRegistrar));

            if (deviceRegistrationSender == null)
                throw new ArgumentNullException(nameof(deviceRegistrationSender));

            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));

            deviceRegistrar.Registered += OnRegistered;
            deviceRegistrar.RegistrationFailed += OnRegistrationFailed;
            deviceRegistrar.Deregistered += OnDeregistered;

            deviceRegistrationSender.RegistrationLate += OnRegistrationLate;
            deviceRegistrationSender.RegistrationLost += OnRegistrationLost;
        }

        public bool IsVisible => true;
        public bool? Urgency => GetUrgency();
        public IEnumerable<KeyValuePair<string, object>> Data => GetData();
        public string StatusLine => GetStatusLine();

        public event Action<IAppStatusNotificationInfo> Updated;

        /// <summary>
        /// Maps the cached state to three values: null while Active, true when Late or Lost, and
        /// false for any other state, such as Deregistered or the state before any event arrived.
        /// </summary>
        private bool? GetUrgency()
        {
            if (_registrationState == RegistrationStatus.Active)
                return null;

            if (_registrationState == RegistrationStatus.Late ||
                _registrationState == RegistrationStatus.Lost)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This is a lazy iterator, so values are read when the sequence is enumerated, not when
        /// Data is fetched, and each read of Data yields a new sequence.
        /// </summary>
        private IEnumerable<KeyValuePair<string, object>> GetData()
        {
            yield return KeyValuePair.Create(RegistrationStateKey, (object) _registrationState);
            yield return KeyValuePair.Create(RegistrationTimeKey, (object) _registrationTime);
            yield return KeyValuePair.Create(RegistrationLastAttemptTimeKey, (object) _registrationLastAttemptTime);
            yield return KeyValuePair.Create(RegistrationNextAttemptTimeKey, (object) _registrationNextAttemptTime);
        }

        private string GetStatusLine()
        {
            string connectionType;
            try
            {
                // WiFi takes precedence when both profiles are present, and cellular is shown as
                // "4G".
                connectionType = Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi)
                    ? "WiFi"
                    : Connectivity.ConnectionProfiles.Contains(ConnectionProfile.Cellular)
                        ? "4G"
                        : string.Empty;
            }
            catch
            {
                // Any failure while querying connectivity just drops the suffix instead of failing
                // the status line.
                connectionType = string.Empty;
            }

            // For example, Active on WiFi gives the template filled with Active's display name,
            // followed by " (WiFi)".
            var text = string.Format(Strings.Caption_AppStatusInfo_Template,
                _registrationState.GetDisplayName(Strings.ResourceManager, null));

            if (!string.IsNullOrWhiteSpace(connectionType))
                text += $" ({connectionType})";

            return text;
        }

        private void OnRegistered()
        {
            // One timestamp is shared so the registration time and the last attempt time match
            // exactly.
            var now = _clock.UtcNow;

            _registrationState = RegistrationStatus.Active;
            _registrationTime = now;
            _registrationLastAttemptTime = now;

            ReportUpdate();
        }

        private void OnRegistrationFailed()
        {
            // A failure records the attempt but leaves the state unchanged, so an Active, Late or
            // Lost state persists.
            _registrationLastAttemptTime = _clock.UtcNow;

            ReportUpdate();
        }

        private void OnDeregistered()
        {
            // Only the state changes here; the timestamps keep their last values.
            _registrationState = RegistrationStatus.Deregistered;

            ReportUpdate();
        }

        private void OnRegistrationLate()
        {
            var now = _clock.UtcNow;

            _registrationState = RegistrationStatus.Late;
            // For example, with a RegistrationInterval of 5 minutes, the next attempt is shown as
            // now plus 5 minutes.
            _registrationNextAttemptTime = now + _settings.RegistrationInterval;

            ReportUpdate();
        }

        private void OnRegistrationLost()
        {
            var now = _clock.UtcNow;

            _registrationState = RegistrationStatus.Lost;
            // Lost uses its own restore interval instead of RegistrationInterval.
            _registrationNextAttemptTime = now + _settings.LostRegistrationRestoreInterval;

            ReportUpdate();
        }

        private void ReportUpdate()
        {
            Updated?.Invoke(this);
        }
    }
}

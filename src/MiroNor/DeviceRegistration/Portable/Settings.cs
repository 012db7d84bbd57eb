/*
 * Holds the device registration settings on top of AppSettings, reading and writing each property
 * through the base Get and Set. Most values are marked as external configuration, and the sender
 * uses the intervals and MaximumRegistrationAttempts to pace its retries. RegistrationId is
 * read-only and is resolved by a function picked in the constructor. With a settings manager the
 * id is created on demand and kept under the RegistrationId key; otherwise it is read from the
 * stored settings as is.
 */
using System;
using System.Runtime.Serialization;
using MiroNor.Common.Configuration;
using MiroNor.DeviceRegistration.Common;

namespace MiroNor.DeviceRegistration.Portable
{
    [DataContract]
    public sealed class Settings : AppSettings<Settings>, ISettings
    {
        private const string RegistrationIdKey = "RegistrationId";
        private readonly ISettingsManager? _settingsManager;
        private readonly Func<Guid> _getRegistrationIdFunc;

        /// <summary>
        /// Passes null for both the store and the manager, so RegistrationId then comes only from
        /// stored settings.
        /// </summary>
        public Settings() : this(null, null) { }

        public Settings(ISettingsStore? settingsStore, ISettingsManager? settingsManager) : base(settingsStore)
        {
            _settingsManager = settingsManager;

            // Without a manager no id is ever created; RegistrationId returns whatever the stored
            // settings hold, which may be an empty id.
            if (_settingsManager == null)
            {
                _getRegistrationIdFunc = GetRegistrationIdFromSettings;
                return;
            }

            _getRegistrationIdFunc = GetOrCreateRegistrationId;
        }

        /// <summary>
        /// Resolved on every read; the property has no setter.
        /// </summary>
        [DataMember]
        public Guid RegistrationId => _getRegistrationIdFunc();

        [DataMember]
        public string? RegistrationToken
        {
            get => Get(p => p.RegistrationToken);
            set => Set(p => p.RegistrationToken, value);
        }

        /// <summary>
        /// A value that is not positive makes the sender fall back to its 30-minute default.
        /// </summary>
        [ExternalConfiguration]
        [DataMember]
        public TimeSpan RegistrationInterval
        {
            get => Get(p => p.RegistrationInterval);
            set => Set(p => p.RegistrationInterval, value);
        }

        /// <summary>
        /// Interval between retries once registration is lost; the same fallback rule applies as
        /// for RegistrationInterval.
        /// </summary>
        [ExternalConfiguration]
        [DataMember]
        public TimeSpan LostRegistrationRestoreInterval
        {
            get => Get(p => p.LostRegistrationRestoreInterval);
            set => Set(p => p.LostRegistrationRestoreInterval, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public string? RegistrationUri
        {
            get => Get(p => p.RegistrationUri);
            set => Set(p => p.RegistrationUri, value);
        }

        /// <summary>
        /// The sender counts failed attempts down from this value. RegistrationLate starts firing
        /// once the count is at or below half of it, and reaching zero means the registration is
        /// lost.
        /// </summary>
        [ExternalConfiguration]
        [DataMember]
        public int MaximumRegistrationAttempts
        {
            get => Get(p => p.MaximumRegistrationAttempts);
            set => Set(p => p.MaximumRegistrationAttempts, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public ConnectionMonitoring ConnectionMonitoring
        {
            get => Get(p => p.ConnectionMonitoring);
            set => Set(p => p.ConnectionMonitoring, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public TimeSpan WifiDisconnectionTimeout
        {
            get => Get(p => p.WifiDisconnectionTimeout);
            set => Set(p => p.WifiDisconnectionTimeout, value);
        }

        public string ApplicationKey => "DR";
        public string ApplicationVersion => "";
        public SettingsType SettingsType => SettingsType.Logics;

        private Guid GetRegistrationIdFromSettings()
        {
            return Get(p => p.RegistrationId);
        }

        private Guid GetOrCreateRegistrationId()
        {
            // Lookup order: the id kept by the manager, then the stored setting, then a new Guid.
            var registrationId = _settingsManager!.GetOrDefault<Guid>(RegistrationIdKey);
            if (registrationId != Guid.Empty)
            {
                return registrationId;
            }

            registrationId = Get(p => p.RegistrationId);

            if (registrationId == Guid.Empty)
            {
                registrationId = Guid.NewGuid();
            }

            // Stores the chosen id under the key so later reads stop at the first step; the value
            // returned is whatever GetOrAdd gives back for that key.
            return _settingsManager.GetOrAdd(RegistrationIdKey, k => registrationId);
        }
    }
}

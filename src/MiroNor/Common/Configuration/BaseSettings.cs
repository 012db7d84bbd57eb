/*
 * Defines base application settings whose properties are each stored and read through the
 * AppSettings base under their own name, and are marked for data contract serialization and with
 * ExternalConfiguration. The parameterless constructor passes no store, so such an instance keeps
 * its values in a private dictionary, and unset properties read as their type's default value:
 * null, false or TimeSpan.Zero.
 */
using System;
using System.Runtime.Serialization;
using MiroNor.Common.Device;

namespace MiroNor.Common.Configuration
{
    [DataContract(Namespace = "")]
    public sealed class BaseSettings : AppSettings<BaseSettings>, IBaseSettings, IAppSettings
    {
        public BaseSettings()
            : this(null)
        {
        }

        public BaseSettings(ISettingsStore settingsStore)
            : base(settingsStore)
        {
        }

        /// <summary>
        /// The DataMember names given here, such as "settingsUri" and "cid", are the serialized
        /// keys. Members with a plain DataMember attribute serialize under their property names.
        /// </summary>
        [ExternalConfiguration]
        [DataMember(Name = "settingsUri")]
        public string SettingsUri
        {
            get => Get(p => p.SettingsUri);
            set => Set(p => p.SettingsUri, value);
        }

        [ExternalConfiguration]
        [DataMember(Name = "cid")]
        public string Cid
        {
            get => Get(p => p.Cid);
            set => Set(p => p.Cid, value);
        }

        [ExternalConfiguration]
        [DataMember(Name = "settingsSyncInterval")]
        public TimeSpan SettingsSyncInterval
        {
            get => Get(p => p.SettingsSyncInterval);
            set => Set(p => p.SettingsSyncInterval, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public bool SettingsHopMustBeResolved
        {
            get => Get(p => p.SettingsHopMustBeResolved);
            set => Set(p => p.SettingsHopMustBeResolved, value);
        }

        [ExternalConfiguration]
        [DataMember(Name = "AdminPinCode")]
        public string AdminPinCode
        {
            get => Get(p => p.AdminPinCode);
            set => Set(p => p.AdminPinCode, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public ActionPreference PauseManuallyEnabled
        {
            get => Get(p => p.PauseManuallyEnabled);
            set => Set(p => p.PauseManuallyEnabled, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public ActionPreference PauseWhileCharging
        {
            get => Get(p => p.PauseWhileCharging);
            set => Set(p => p.PauseWhileCharging, value);
        }

        public string ApplicationKey => "base";

        public string ApplicationVersion => "";

        /// <summary>
        /// Combines all three named flags into one value.
        /// </summary>
        public SettingsType SettingsType => SettingsType.Unauthenticated | SettingsType.Authenticated | SettingsType.Client;
    }
}

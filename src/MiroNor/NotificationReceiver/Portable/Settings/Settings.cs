/*
 * Application settings for the notification receiver, serialized by DataContract and built on
 * AppSettings<Settings>. Each stored property reads and writes through the base class's Get and
 * Set, passing a lambda that names the property itself, so values live in whatever ISettingsStore
 * the constructor received. The per-priority options form four identical triples (show, vibrate,
 * sound file) for Critical, High, Normal and Low, plus a vibrate and sound pair for a lost
 * connection. ApplicationKey, ApplicationVersion and SettingsType are not DataMembers and are
 * never serialized.
 */
using MiroNor.Common.Configuration;
using MiroNor.Common.Device;
using MiroNor.MessageCentre.Common.Model;
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using MiroNor.NotificationReceiver.Portable.Common;

namespace MiroNor.NotificationReceiver.Portable.Settings
{
    [DataContract]
    public sealed class Settings : AppSettings<Settings>, ISettings
    {
        /// <summary>
        /// Passes a null store to the other constructor; how a missing store is handled is left to
        /// AppSettings.
        /// </summary>
        public Settings() : this(null)
        {
        }

        public Settings(ISettingsStore settingsStore) : base(settingsStore)
        {
        }

        [ExternalConfiguration]
        [DataMember(Name = "NotificationCentreUri")]
        public string NotificationCentreUri
        {
            // The lambda only tells the base class which property to read or write, so each getter
            // and setter must name its own property; copying a pair without changing the lambda
            // would make two properties share one value.
            get => Get(p => p.NotificationCentreUri);
            set => Set(p => p.NotificationCentreUri, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public TimeSpan NotificationPollingInterval
        {
            get => Get(p => p.NotificationPollingInterval);
            set => Set(p => p.NotificationPollingInterval, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public ReceiverTypes AllowedReceivers
        {
            get => Get(p => p.AllowedReceivers);
            set => Set(p => p.AllowedReceivers, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public NotificationSenderTypes AllowedSenders
        {
            get => Get(p => p.AllowedSenders);
            set => Set(p => p.AllowedSenders, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public int CommunicationPort
        {
            get => Get(p => p.CommunicationPort);
            set => Set(p => p.CommunicationPort, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public double ThresholdVolumeLevel
        {
            get => Get(p => p.ThresholdVolumeLevel);
            set => Set(p => p.ThresholdVolumeLevel, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public TimeSpan CheckingVolumeInterval
        {
            get => Get(p => p.CheckingVolumeInterval);
            set => Set(p => p.CheckingVolumeInterval, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public TimeSpan ProcessingActiveNotificationsInterval
        {
            get => Get(p => p.ProcessingActiveNotificationsInterval);
            set => Set(p => p.ProcessingActiveNotificationsInterval, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public TimeSpan ProcessingCompletedNotificationsInterval
        {
            get => Get(p => p.ProcessingCompletedNotificationsInterval);
            set => Set(p => p.ProcessingCompletedNotificationsInterval, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public TimeSpan DeleteCompletedNotificationsAfter
        {
            get => Get(p => p.DeleteCompletedNotificationsAfter);
            set => Set(p => p.DeleteCompletedNotificationsAfter, value);
        }

        [ExternalConfiguration]
        [DataMember]
        public double VolumeLevelInActiveCall
        {
            get => Get(p => p.VolumeLevelInActiveCall);
            set => Set(p => p.VolumeLevelInActiveCall, value);
        }

        /// <summary>
        /// The serialized name differs from the property name, so renaming the property leaves
        /// stored data readable, but changing this Name string would stop existing data from
        /// mapping here. The same holds for every priority and connection-lost member below.
        /// </summary>
        [ExternalConfiguration]
        [DataMember(Name = "ShowNotificationsForCriticalPriority")]
        public ActionPreference PriorityCriticalShowNotifications
        {
            get => Get(p => p.PriorityCriticalShowNotifications);
            set => Set(p => p.PriorityCriticalShowNotifications, value);
        }

        /// <summary>
        /// Serialized as "VibrateForCriticalPriority"; the pattern Show/Vibrate/SoundFilePath plus
        /// For plus level plus Priority repeats for High, Normal and Low.
        /// </summary>
        [ExternalConfiguration]
        [DataMember(Name = "VibrateForCriticalPriority")]
        public ActionPreference PriorityCriticalVibrate
        {
            get => Get(p => p.PriorityCriticalVibrate);
            set => Set(p => p.PriorityCriticalVibrate, value);
        }

        [ExternalConfiguration]
        [DataMember(Name = "SoundFilePathForCriticalPriority")]
        public string PriorityCriticalSoundFilePath
        {
            get => Get(p => p.PriorityCriticalSoundFilePath);
            set => Set(p => p.PriorityCriticalSoundFilePath, value);
        }

        [ExternalConfiguration]
        [DataMember(Name = "ShowNotificationsForHighPriority")]
        public ActionPreference PriorityHighShowNotifications
        {
            get => Get(p => p.PriorityHighShowNotifications);
            set => Set(p => p.PriorityHighShowNotifications, value);
        }

        [ExternalConfiguration]
        [DataMember(Name = "VibrateForHighPriority")]
        public ActionPreference PriorityHighVibrate
        {
            get => Get(p => p.PriorityHighVibrate);
            set => Set(p => p.PriorityHighVibrate, value);
        }

        [ExternalConfiguration]
        [DataMember(Name = "SoundFilePathForHighPriority")]
        public string PriorityHighSoundFilePath
        {
            get => Get(p => p.PriorityHighSoundFilePath);
            set => Set(p => p.PriorityHighSoundFilePath, value);
        }

        [ExternalConfiguration]
        [DataMember(Name = "ShowNotificationsForNormalPriority")]
        public ActionPreference PriorityNormalShowNotifications
        {
            get => Get(p => p.PriorityNormalShowNotifications);
            set => Set(p => p.PriorityNormalShowNotifications, value);
        }

        [ExternalConfiguration]
        [DataMember(Name = "VibrateForNormalPriority")]
        public ActionPreference PriorityNormalVibrate
        {
            get => Get(p => p.PriorityNormalVibrate);
            set => Set(p => p.PriorityNormalVibrate, value);
        }

        [ExternalConfiguration]
        [DataMember(Name = "SoundFilePathForNormalPriority")]
        public string PriorityNormalSoundFilePath
        {
            get => Get(p => p.PriorityNormalSoundFilePath);
            set => Set(p => p.PriorityNormalSoundFilePath, value);
        }

        [ExternalConfiguration]
        [DataMember(Name = "ShowNotificationsForLowPriority")]
        public ActionPreference PriorityLowShowNotifications
        {
            get => Get(p => p.PriorityLowShowNotifications);
            set => Set(p => p.PriorityLowShowNotifications, value);
        }

        [ExternalConfiguration]
        [DataMember(Name = "VibrateForLowPriority")]
        public ActionPreference PriorityLowVibrate
        {
            get => Get(p => p.PriorityLowVibrate);
            set => Set(p => p.PriorityLowVibrate, value);
        }

        [ExternalConfiguration]
        [DataMember(Name = "SoundFilePathForLowPriority")]
        public string PriorityLowSoundFilePath
        {
            get => Get(p => p.PriorityLowSoundFilePath);
            set => Set(p => p.PriorityLowSoundFilePath, value);
        }

        /// <summary>
        /// Connection loss has vibrate and sound settings but, unlike the priority levels, no
        /// show-notification setting.
        /// </summary>
        [ExternalConfiguration]
        [DataMember(Name = "VibrateForConnectionLost")]
        public ActionPreference ConnectionLostVibrate
        {
            get => Get(p => p.ConnectionLostVibrate);
            set => Set(p => p.ConnectionLostVibrate, value);
        }

        [ExternalConfiguration]
        [DataMember(Name = "SoundFilePathForConnectionLost")]
        public string ConnectionLostSoundFilePath
        {
            get => Get(p => p.ConnectionLostSoundFilePath);
            set => Set(p => p.ConnectionLostSoundFilePath, value);
        }

        /// <summary>
        /// A DataMember without ExternalConfiguration, unlike the other stored values, yet still
        /// persisted through Get and Set.
        /// </summary>
        [DataMember] public string PnsRegistrationToken
        {
            get => Get(p => p.PnsRegistrationToken);
            set => Set(p => p.PnsRegistrationToken, value);
        }

        /// <summary>
        /// The logging switch uses the same ActionPreference type as the notification actions
        /// rather than a bool.
        /// </summary>
        [ExternalConfiguration]
        [DataMember]
        public ActionPreference EnableLogging
        {
            get => Get(p => p.EnableLogging);
            set => Set(p => p.EnableLogging, value);
        }

        /// <summary>
        /// A fixed key returned on every read; it has no DataMember, so it is never serialized or
        /// stored.
        /// </summary>
        public string ApplicationKey => "Notification.Receiver";

        /// <summary>
        /// A plain auto-property outside Get/Set and without DataMember, so it lives only in this
        /// instance and is lost unless set again after loading.
        /// </summary>
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Always reports application settings; the value is constant.
        /// </summary>
        public SettingsType SettingsType => SettingsType.ApplicationSettings;
    }
}

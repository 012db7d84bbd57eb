/*
 * Declares application settings on top of IAppSettings. Every member is get-only, so consumers
 * read values through this interface but cannot change them through it.
 */
using MiroNor.Common.Configuration;
using MiroNor.Common.Device;
using MiroNor.MessageCentre.Common.Model;
using MiroNor.NotificationReceiver.Portable.Common;
using System;

namespace MiroNor.NotificationReceiver.Portable.Settings
{
    public interface ISettings : IAppSettings
    {
        string PnsRegistrationToken { get; }

        string NotificationCentreUri { get; }

        /// <summary>
        /// The interval settings here and below are TimeSpan values rather than raw numbers.
        /// </summary>
        TimeSpan NotificationPollingInterval { get; }

        ReceiverTypes AllowedReceivers { get; }

        NotificationSenderTypes AllowedSenders { get; }

        int CommunicationPort { get; }

        /// <summary>
        /// Volume levels are doubles, and this interface sets no range for them.
        /// </summary>
        double ThresholdVolumeLevel { get; }

        TimeSpan CheckingVolumeInterval { get; }

        TimeSpan ProcessingActiveNotificationsInterval { get; }

        TimeSpan ProcessingCompletedNotificationsInterval { get; }

        TimeSpan DeleteCompletedNotificationsAfter { get; }

        double VolumeLevelInActiveCall { get; }


        /// <summary>
        /// Critical, High, Normal and Low each repeat the same three members: show-notifications,
        /// vibrate and sound file path. A new priority level would need all three.
        /// </summary>
        ActionPreference PriorityCriticalShowNotifications { get; }

        ActionPreference PriorityCriticalVibrate { get; }

        string PriorityCriticalSoundFilePath { get; }


        ActionPreference PriorityHighShowNotifications { get; }

        ActionPreference PriorityHighVibrate { get; }

        string PriorityHighSoundFilePath { get; }


        ActionPreference PriorityNormalShowNotifications { get; }

        ActionPreference PriorityNormalVibrate { get; }

        string PriorityNormalSoundFilePath { get; }


        ActionPreference PriorityLowShowNotifications { get; }

        ActionPreference PriorityLowVibrate { get; }

        string PriorityLowSoundFilePath { get; }


        /// <summary>
        /// The connection-lost group has vibrate and sound path but no show-notifications member,
        /// unlike the priority groups.
        /// </summary>
        ActionPreference ConnectionLostVibrate { get; }

        string ConnectionLostSoundFilePath { get; }


        /// <summary>
        /// Logging is an ActionPreference rather than a bool, so it takes whatever values that type
        /// defines.
        /// </summary>
        ActionPreference EnableLogging { get; }
    }
}

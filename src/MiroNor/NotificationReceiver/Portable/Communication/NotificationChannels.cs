/*
 * Builds the lists of channels from the allowed receiver and sender flags that the settings hold
 * when the call is made. Each call creates fresh instances that share the injected logging, clock,
 * settings and notification service. Nothing is cached, so two calls give two separate sets of
 * receivers, each with its own timer or listening socket.
 */
using System.Collections.Generic;
using MiroNor.Common.Annotations;
using MiroNor.Common.Log;
using MiroNor.Common.Timing;
using MiroNor.MessageCentre.Common.Model;
using MiroNor.NotificationReceiver.Portable.Common;
using MiroNor.NotificationReceiver.Portable.Services;
using MiroNor.NotificationReceiver.Portable.Settings;

namespace MiroNor.NotificationReceiver.Portable.Communication
{
    /// <summary>
    /// New receivers and senders for what <see cref="ISettings.AllowedReceivers"/> and <see cref="ISettings.AllowedSenders"/>
    /// allow at the time of the call: polling and socket receivers, the MessageCentre sender.
    /// The platform's channels (push, SMS) come from the platform.
    /// </summary>
    public sealed class NotificationChannels : INotificationChannels
    {
        private readonly ILogging _logging;
        private readonly IClock _clock;
        private readonly ISettings _settings;
        private readonly INotificationService _notificationService;

        public NotificationChannels([NotNull] ILogging logging,
                                    [NotNull] IClock clock,
                                    [NotNull] ISettings settings,
                                    [NotNull] INotificationService notificationService)
        {
            _logging = logging;
            _clock = clock;
            _settings = settings;
            _notificationService = notificationService;
        }

        public IEnumerable<INotificationReceiver> GetReceivers()
        {
            var receivers = new List<INotificationReceiver>();
            // Each flag is tested on its own; with both flags set the list holds the polling
            // receiver first and then the socket receiver.
            if (_settings.AllowedReceivers.HasFlag(ReceiverTypes.Polling))
                receivers.Add(new PollingNotificationReceiver(_logging, _clock, _settings, _notificationService));
            if (_settings.AllowedReceivers.HasFlag(ReceiverTypes.Socket))
                receivers.Add(new SocketNotificationReceiver(_logging, _settings));
            return receivers;
        }

        public IEnumerable<INotificationSender> GetSenders()
        {
            var senders = new List<INotificationSender>();
            // With AllowedSenders at None the HasFlag test fails and an empty list is returned.
            if (_settings.AllowedSenders.HasFlag(NotificationSenderTypes.MessageCentre))
                senders.Add(new MessageCentreNotificationSender(_notificationService));
            return senders;
        }
    }
}

/*
 * Wraps the message-centre client for this device, passing the registration id from the
 * device-registration settings on every dequeue, acknowledge and reply call.
 * FetchNotificationQueue turns raw queue entries into notifications and drops any the factory
 * rejects; on any exception it logs and returns the list with false. AcknowledgeNotification has
 * no catch, so client errors reach the caller, and it hands back the client's response unchanged.
 * ReplyNotification instead turns success or failure into a bool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.DeviceRegistration.Common;
using MiroNor.Common.Log;
using MiroNor.MessageCentre.API.Common;
using MiroNor.MessageCentre.Common.Models;
using MiroNor.NotificationReceiver.Portable.Data;

namespace MiroNor.NotificationReceiver.Portable.Services
{
    public class NotificationService : INotificationService
    {
        private const string LogPrefix = nameof(NotificationService);
        private readonly ILogging _logging;
        private readonly MessageCentre.API.Common.INotificationService _client;
        private readonly DeviceRegistration.Common.ISettings _drSettings;

        public NotificationService(
            [NotNull] ILogging logging,
            [NotNull] MessageCentre.API.Common.INotificationService client,
            [NotNull] DeviceRegistration.Common.ISettings drSettings)
        {
            _logging = logging;
            _client = client;
            _drSettings = drSettings;
        }

        public async Task<(IEnumerable<INotification> notifications, bool hasRemainingNotifications)> FetchNotificationQueue()
        {
           _logging.Diagnostic("NotificationService try to fetch notifications");
            var result = new List<INotification>();
            try
            {
                // The registration id is read at call time, so a changed registration is used on
                // the next fetch.
                var response = await _client.DequeAsync(_drSettings.RegistrationId);
                if (response.Notifications != null)
                {
                    // Each entry goes through Data.Notification.New with this type's name as the
                    // second argument; entries it returns null for are filtered out. With a null
                    // Notifications list this block is skipped and an empty list is returned with
                    // the server's flag.
                    var notifications = response.Notifications
                        .Select(m => Data.Notification.New(m, GetType().Name))
                        .Where(n => n != null)
                        .ToList();
                    result.AddRange(notifications);
                    _logging.Diagnostic($"{LogPrefix} fetched '{notifications.Count()}' notifications from queue");
                }

                // The remaining flag comes straight from the server response, even when no
                // notifications were converted.
                return (result, response.HasRemainingNotifications);
            }
            catch (Exception e)
            {
                _logging.Diagnostic($"{LogPrefix} did not fetch notifications from queue. Reason: '{e}'");
            }

            // Reached only after an exception: false is returned so a failed fetch never reports
            // more waiting, together with whatever was added before the failure, normally nothing.
            return (result, false);
        }

        public async Task<AcknowledgeResponse> AcknowledgeNotification(string message)
        {
            _logging.Diagnostic($"NotificationService try to ack '{message}'");

            // No try/catch here: network or server failures propagate to the caller, unlike the
            // other two methods.
            var response = await _client.AcknowledgeAsync(
                _drSettings.RegistrationId,
                new AcknowledgeData{Message = message});

            // The null-conditional keeps logging working if the client returns no response object.
            _logging.Diagnostic($"{LogPrefix} received ack response with state '{response?.State}'");

            return response;
        }

        public async Task<bool> ReplyNotification(string message)
        {
            _logging.Diagnostic($"NotificationService try to reply '{message}'");
            try
            {
                // True only when ReplyAsync completes without throwing; any exception is logged
                // and mapped to false.
                await _client.ReplyAsync(
                    _drSettings.RegistrationId,
                    new ReplyData() {Message = message});

                _logging.Diagnostic("NotificationService received reply");
                return true;
            }
            catch (Exception e)
            {
                _logging.Diagnostic($"{LogPrefix} hasn't received reply Reason: {e}");
                return false;
            }
        }
    }
}

/*
 * Sends a notification's reply by putting its sequence number and chosen button into the reply
 * text and passing that text to the notification service; a true result maps to Delivered and a
 * false one to SendingFailed.
 */
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.NotificationReceiver.Portable.Services;

namespace MiroNor.NotificationReceiver.Portable.Communication
{
    /// <summary>
    /// Replies to a notification through the MessageCentre (POST {registrationId}/reply) with the text
    /// <c>N{sequence:000}'{reply}'</c>, e.g. <c>N007'Accept'</c>.
    /// </summary>
    public sealed class MessageCentreNotificationSender : INotificationSender
    {
        private readonly INotificationService _notificationService;

        public MessageCentreNotificationSender([NotNull] INotificationService notificationService)
        {
            _notificationService = notificationService;
        }

        public async Task<ReplyState> Send(INotification notification)
        {
            // The :000 format pads to at least three digits, so sequence 7 gives N007 and 1234
            // stays N1234.
            var message = $"N{notification.SequenceNumber:000}'{notification.RepliedWith}'";
            return await _notificationService.ReplyNotification(message) ? ReplyState.Delivered : ReplyState.SendingFailed;
        }
    }
}

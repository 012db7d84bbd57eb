/*
 * Android-specific notification manager that passes settings, clock, logging and the sound,
 * vibration and reply callbacks to the portable base class. For each notification it supplies a
 * new NotificationAlertDialog as the popup.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Log;
using MiroNor.Common.Timing;
using MiroNor.NotificationReceiver.Portable;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.NotificationReceiver.Portable.Settings;

namespace MiroNor.NotificationReceiver.Droid.Alerts
{
    internal sealed class NotificationManager : Portable.NotificationManager
    {
        private readonly NotificationReceiverApplication _application;
        private readonly IUIThread _uiThread;

        public NotificationManager(
            NotificationReceiverApplication application,
            ISettings settings,
            IUIThread uiThread,
            IClock clock, 
            IDialogFeature dialogFeature, 
            Action<Guid, string> replyWith, 
            Action<string, double, bool> playSound, 
            Action stopSound,
            Action<bool> startVibrate,
            Action stopVibrate, 
            ILogging logContext) : base(settings, logContext, clock, dialogFeature, replyWith, playSound, stopSound, startVibrate, stopVibrate)
        {
            _application = application;
            _uiThread = uiThread;
        }

        protected override Task<INotificationPopup> GetNotificationPopupFor(INotification notification)
        {
            // A new dialog is built for every request and wrapped in an already completed task.
            // The Clock and Logging values come from the base class.
            return Task.FromResult<INotificationPopup>(new NotificationAlertDialog(_application, _uiThread, Clock, notification, Logging));
        }
    }
}

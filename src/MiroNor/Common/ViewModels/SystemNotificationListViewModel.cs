/*
 * Holds an observable list of resolvable notifications and refills it from a notifications channel
 * when SyncAsync is called. It does not subscribe to channel changes and does not switch to the UI
 * thread, so the collection is updated on the caller's thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Log;
using MiroNor.Common.Mvvm;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;

namespace MiroNor.Common.ViewModels
{
    public class SystemNotificationListViewModel:ViewModelBase
    {
        private const string LogPrefix = nameof(SystemNotificationListViewModel);
        
        private  ObservableCollection<IResolvableNotification> _notifications;
        private readonly ILogging _logging;
        private readonly INotificationsChannel _notificationsChannel;
        
        public SystemNotificationListViewModel([NotNull] ILogging logging, INotificationsChannel notificationsChannel)
        {
            _logging = logging ?? throw new ArgumentNullException(nameof(logging));
            _notificationsChannel = notificationsChannel;
            // Created once here; syncs replace its contents through Set.
            Notifications = new ObservableCollection<IResolvableNotification>();
        }

        public ObservableCollection<IResolvableNotification> Notifications
        {
            get => _notifications;
            private set => Set(ref _notifications, value);
        }

        public Task SyncAsync(System.Collections.Generic.IEnumerable<IResolvableNotification> notifications)
        {
            // Count enumerates the sequence once for the log, and Set enumerates it again.
            _logging.Diagnostic($"{LogPrefix} set '{notifications.Count()}' notifications to Items");
            Notifications.Set(notifications);
            // Completes synchronously, and the collection has already been updated when the task
            // is returned.
            return Task.FromResult<object>(null);
        }
        
        /// <summary>
        /// Reads every notification from the channel and replaces the collection's contents with
        /// them.
        /// </summary>
        public override async Task SyncAsync()
        {
            _logging.Diagnostic("SystemNotificationListViewModel sync the ViewModel");
            await SyncAsync(_notificationsChannel.GetAll());
        }
    }
}

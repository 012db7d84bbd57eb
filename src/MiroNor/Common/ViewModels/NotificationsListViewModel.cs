/*
 * Keeps an observable list of resolvable notifications in step with a notifications channel. The
 * constructor subscribes to ChannelChanged. Each change triggers a full resync that reads every
 * notification with GetAll and hands them to the collection on the UI thread. Callers can also
 * push a given set of notifications through SyncAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Log;
using MiroNor.Common.Mvvm;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;

namespace MiroNor.Common.ViewModels
{
    public class NotificationsListViewModel:ViewModelBase
    {
        private const string LogPrefix = nameof(NotificationsListViewModel);
        
        private ObservableCollection<IResolvableNotification> _notifications;
        private readonly ILogging _logging;
        private readonly INotificationsChannel _notificationsChannel;
        private readonly IUIThread _uiThread;
        
        public NotificationsListViewModel([NotNull] ILogging logging, [NotNull] INotificationsChannel notificationsChannel, [NotNull] IUIThread uiThread)
        {
            _logging = logging;
            _notificationsChannel = notificationsChannel;
            _uiThread = uiThread;
            _notificationsChannel.ChannelChanged += OnNotificationsChannelChanged;

            // The collection instance is created once here, and later syncs replace its contents
            // rather than the property value.
            Notifications = new ObservableCollection<IResolvableNotification>();
            
        }

        public  ObservableCollection<IResolvableNotification> Notifications
        {
            get => _notifications;
            private set => Set(ref _notifications, value);
        }

        public Task SyncAsync(System.Collections.Generic.IEnumerable<IResolvableNotification> notifications)
        {
            // Count enumerates the sequence once for the log, and Set enumerates it again later on
            // the UI thread, so a lazily produced sequence is read twice.
            _logging.Diagnostic($"{LogPrefix} set '{notifications.Count()}' notifications to Items");
            _uiThread.Run(() => { Notifications.Set(notifications); });
            // The returned task is already complete, so awaiting it does not wait for the UI
            // thread to apply the update.
            return Task.FromResult<object>(null);
        }

        public override async Task SyncAsync()
        {
            _logging.Diagnostic("NotificationsListViewModel sync the ViewModel");
            await SyncAsync(_notificationsChannel.GetAll());
        }
        
        /// <summary>
        /// Declared async void to fit the event handler signature, so the channel raising the event
        /// cannot await the resync or observe its exceptions.
        /// </summary>
        private async void OnNotificationsChannelChanged(object sender, NotificationsChannelEventArgs e)
        {
            await this.SyncAsync();
        }
    }
}

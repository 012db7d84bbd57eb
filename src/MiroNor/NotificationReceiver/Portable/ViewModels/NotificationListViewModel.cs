/*
 * Backs a list of notifications: SyncAsync pulls all notifications from the provider, orders them
 * and loads them into Items. SyncAndResendUndeliveredNotificationsAsync starts a resend once the
 * sync task ends, but returns only the sync task. ClearCompleted shows a yes/no confirmation whose
 * options are built once and reused; choosing yes clears completed notifications and, only if that
 * succeeds, starts a fresh sync. Reset empties Items without touching the provider.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Interfaces.Dialogs;
using MiroNor.Common.Log;
using MiroNor.Common.Mvvm;
using MiroNor.Common.Resources;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.NotificationReceiver.Portable.Extensions;
using MiroNor.NotificationReceiver.Portable.Resources;

namespace MiroNor.NotificationReceiver.Portable.ViewModels
{
    public class NotificationListViewModel : ViewModelBase
    {
        private const string LogPrefix = nameof(NotificationListViewModel);

        private readonly ILogging _logging;

        private readonly INotificationProvider _notificationProvider;

        private readonly IDialogFeature _dialogFeature;

        /// <summary>
        /// Lazy, so the dialog options and their closures are built on the first ClearCompleted
        /// call and reused afterwards.
        /// </summary>
        private readonly Lazy<ConfirmationDialogOptions> _clearCompletedConfirmationDialogOptions;

        public NotificationListViewModel([NotNull]ILogging logging, [NotNull]INotificationProvider notificationProvider, [NotNull] IDialogFeature dialogFeature)
        {
            _logging = logging ?? throw new ArgumentNullException(nameof(logging));
            _notificationProvider = notificationProvider ?? throw new ArgumentNullException(nameof(notificationProvider));
            _dialogFeature = dialogFeature ?? throw new ArgumentNullException(nameof(dialogFeature));
            _clearCompletedConfirmationDialogOptions = new Lazy<ConfirmationDialogOptions>(GetClearCompletedConfirmationDialogOptions);
            Items = new ObservableCollection<INotification>();
        }

        public ObservableCollection<INotification> Items { get; }

        public override async Task SyncAsync()
        {
            _logging.Diagnostic("NotificationListViewModel sync the ViewModel");

            // Materialized once so the logged count and the ordered list come from the same set.
            var notifications = (await _notificationProvider.GetAsync()).ToList();
            _logging.Diagnostic($"{LogPrefix} set '{notifications.Count}' notifications to Items");
            Items.Set(notifications.OrderNotifications());
        }

        public Task SyncAndResendUndeliveredNotificationsAsync()
        {
            var syncTask = SyncAsync();
            // A plain ContinueWith runs whether the sync succeeded, failed or was cancelled; the
            // resend task it starts is neither awaited nor returned, so callers see completion as
            // soon as the sync ends.
            syncTask.ContinueWith(t => _notificationProvider.ResendUndeliveredNotificationsAsync());
            return syncTask;
        }

        public void ClearCompleted()
        {
            _dialogFeature.ShowConfirmation(_clearCompletedConfirmationDialogOptions.Value);
        }

        public override void Reset()
        {
            // Only empties the collection; the cached dialog options and provider data stay as
            // they are.
            Items.Clear();
        }

        private ConfirmationDialogOptions GetClearCompletedConfirmationDialogOptions()
        {
            var title = Resources.Strings.Caption_DeleteAllCompletedNotificationsConfirmation;
            var confirmationAction = FrameworkStrings.Caption_Yes;
            Func<Task> yesAction = () =>
            {
                var task = _notificationProvider.ClearCompletedAsync();
                // The continuation is not returned, so the dialog receives the clear task and
                // finishes waiting before the re-sync does.
                task.ContinueWith(t =>
                {
                    // A failed or cancelled clear leaves Items as they were; the list is only
                    // refreshed after the clear ran to completion.
                    if (t.IsFaulted || t.IsCanceled)
                        return;

                    SyncAsync().Touch();
                });

                return task;
            };

            var refusalAction = FrameworkStrings.Caption_No;
            // Refusing does nothing and completes immediately.
            Func<Task> noAction = () => Task.CompletedTask;

            return new ConfirmationDialogOptions(title, confirmationAction, yesAction, refusalAction, noAction);
        }
    }
}

/*
 * Drives a diagnostics screen: it shows the app version and uploads settings or log files,
 * reporting progress through the notifications channel. A log upload turns CanExecuteLogsUpload
 * off while it runs. On success it stores the upload details and removes any earlier failure
 * notification. On failure it adds a single resolvable error notification, or shows the one
 * already there, and that notification's retry starts another upload. Either way the flag is
 * turned back on and UpdateUI is raised, because these properties send no change notification of
 * their own.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.Portable.Resources;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Diagnostic;
using MiroNor.Common.Extensions;
using MiroNor.Common.Mvvm;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Resources;
using Strings = MiroNor.Authorization.Portable.Resources.Strings;

namespace MiroNor.Authorization.Portable.ViewModels
{
    public class DataDiagnosticViewModel : ViewModelBase
    {
        private readonly INotificationsChannel _channel;
        private readonly IBackgroundThread _backgroundThread;
        private readonly ISettingsUploader _settingsUploader;
        private readonly ILogsUploader _logsUploader;

        public event Action UpdateUI;
        public const string UploadSettingsLabel = "UploadSettings";
        public const string UploadLogsLabel = "UploadLogs";
        public string ApplicationVersion { get; }
        public bool CanExecuteLogsUpload { get; private set; }
        public string LogsUploadDetails { get; private set; }
        
        public DataDiagnosticViewModel(
            ISettingsUploader settingsUploader,
            ILogsUploader logsUploader,
            INotificationsChannel channel,
            IBackgroundThread backgroundThread,
            IAppVersion appVersion)
        {
            _channel = channel;
            _backgroundThread = backgroundThread;
            _settingsUploader = settingsUploader;
            _logsUploader = logsUploader;
            ApplicationVersion = appVersion.Version;
            CanExecuteLogsUpload = true;
        }

        public Task UploadSettingsAsync()
        {
            return _backgroundThread.Run(() =>
            {
                try
                {
                    // The catch covers exceptions thrown while SendSettingsAsync starts; a fault
                    // reported later through the returned task is not handled by this catch.
                    return _settingsUploader.SendSettingsAsync();
                }
                catch(Exception e)
                {
                    _channel.NotifyWithMessage(e.GetDisplayMessage());
                    return Task.CompletedTask;
                }
            });
        }

        public Task<bool> UploadLogsAsync()
        {
            return _backgroundThread.Run(() =>
            {
                // CanExecuteLogsUpload is a plain auto-property, so the view learns of this change
                // only when it next reads the property or when UpdateUI fires at the end.
                CanExecuteLogsUpload = false;
                _channel.NotifyWithMessage(Strings.Caption_SendingLogFilesToServer);

                return _logsUploader.UploadLogsAsync(CancellationToken.None)
                    .ContinueWith(t =>
                    {
                        var successfulSent = false;

                        // IsFaulted is tested first because a faulted task also has IsCompleted
                        // set. The message shown is that of the first inner exception in the
                        // task's AggregateException.
                        if(t.IsFaulted)
                        {
                            AddSendingLogsFailedNotificationIfNotExists(t.Exception?.InnerException?.Message);
                        }
                        else if(t.IsCompleted)
                        {
                            _channel.NotifyWithMessage(Strings.Caption_LogFilesSuccessfullySentToServer);
                            LogsUploadDetails = t.Result;
                            RemoveSendingLogsFailedNotificationIfExists();
                            successfulSent = true;
                        }

                        // Runs after both success and failure, so the upload can be started again
                        // and the view refreshes before the result is returned.
                        CanExecuteLogsUpload = true;
                        UpdateUI?.Invoke();
                        
                        return successfulSent;
                    });
            });
        }

        public override void Reset()
        {
            base.Reset();
            // Clears the last upload details and turns uploads back on, in addition to the base
            // reset.
            LogsUploadDetails = null;
            CanExecuteLogsUpload = true;
        }

        private void AddSendingLogsFailedNotificationIfNotExists(string errorMessage)
        {
            var notification = GetSendingLogsFailedNotification();
            // An existing failure notification is shown again rather than duplicated, so it keeps
            // its first description and the new error message is not used.
            if(notification != null)
            {
                _channel.Show(notification);
                return;
            }

            _channel.Add(new ResolvableNotification
            {
                Id = NotificationTypes.SendingLogsFailed,
                Severity = Severity.Error,
                Title = FrameworkStrings.Error,
                Description = errorMessage,
                TryResolve = () =>
                {
                    // Retry starts a fresh upload and passes its success flag on as the resolve
                    // result; a repeated failure shows this same notification again through the
                    // branch above.
                    return UploadLogsAsync().ContinueWith(t => t.Result);
                }
            });
        }

        private IResolvableNotification GetSendingLogsFailedNotification()
        {
            return _channel.FindByType(NotificationTypes.SendingLogsFailed);
        }

        private void RemoveSendingLogsFailedNotificationIfExists()
        {
            var notification = GetSendingLogsFailedNotification();
            if(notification == null)
            {
                return;
            }

            _channel.Remove(notification);
        }
    }
}

/*
 * Keeps a local notification store in step with notifications pushed by receivers, sends user or
 * automatic replies through senders, and raises events so listeners can refresh. Incoming
 * notifications pass through OnNotificationReceived. There they are queued, throttled to one every
 * second, and acknowledged with the notification service. They are then added, updated or deleted
 * through ModifyNotificationAsync, which runs store changes one at a time. Replies from
 * SendReplyAsync, auto-reply and the active-notification timer all go through ReplyAsync and then
 * ReplyThroughSendersAsync, which tries senders in order. Two timers, armed by Start and disposed
 * by Stop, auto-answer expired active notifications and delete old completed ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Timing;
using MiroNor.Common.Utils;
using MiroNor.MessageCentre.Common.Model;
using MiroNor.NotificationReceiver.Portable.Communication;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.NotificationReceiver.Portable.Services;
using MiroNor.NotificationReceiver.Portable.Settings;

namespace MiroNor.NotificationReceiver.Portable
{
    using MiroNor.MessageCentre.Common.Models;

    /// <summary>
    /// Most mutable state is touched inside _thread.Run delegates. SetSenders, AutoReply,
    /// StopAutoReply and GetReceivers run directly on the caller's thread instead.
    /// </summary>
    public sealed class NotificationProvider : INotificationProvider, IDisposable
    {
        private const string LogPrefix = "NotificationProvider";

        /// <summary>
        /// Only SetReceivers changes this list, and it does so while the provider is stopped. Start
        /// attaches OnNotificationReceived to each entry and StopAsync detaches it, so the same
        /// entries must be present between those two calls.
        /// </summary>
        private readonly List<INotificationReceiver> _receivers = new List<INotificationReceiver>();
        /// <summary>
        /// ReplyThroughSendersAsync tries these in list order and works on a ToList copy taken when
        /// it starts.
        /// </summary>
        private readonly IList<INotificationSender> _senders = new List<INotificationSender>();
        private readonly ILogging _logging;
        private readonly IBackgroundThread _thread;
        private readonly IClock _clock;
        private readonly ISettings _settings;
        private readonly IDataProvider _dataProvider;
        private readonly INotificationService _notificationService;

        /// <summary>
        /// Tail of the chain that serializes store modifications. Each ModifyNotificationAsync call
        /// swaps in its own task here and waits for the one it replaced.
        /// </summary>
        private Task _lastNotificationModificationTask = TaskEx.Completed;

        /// <summary>
        /// Created when Start runs and re-armed after each processing pass. They are disposed by
        /// StopAsync, or when their interval setting is zero or negative.
        /// </summary>
        private ITimer _processingActiveNotificationsTimer;
        private ITimer _processingCompletedNotificationsTimer;

        /// <summary>
        /// Each field is non-null while a fetch or pass is in flight. Concurrent callers get that
        /// same task instead of starting another, and the pass's finally block resets the field to
        /// null.
        /// </summary>
        private TaskCompletionSource<IEnumerable<INotification>> _getNotificationsTask;
        private TaskCompletionSource<bool> _processActiveNotificationsTask;
        private TaskCompletionSource<bool> _processCompletedNotificationsTask;

        /// <summary>
        /// Set by Start and cleared by StopAsync. The timer methods check it, so a pass that
        /// finishes after Stop does not schedule another.
        /// </summary>
        private bool _running;
        /// <summary>
        /// When non-blank, AddNotificationAsync replies to each newly stored, not-yet-completed
        /// notification with this text instead of raising NotificationReceived.
        /// </summary>
        private string _autoReplyOption;

        private readonly DelegateQueue _remoteUpdatesHandlingQueue = new DelegateQueue();
        /// <summary>
        /// Earliest time the next incoming notification may be handled. DateTime.MinValue lets the
        /// first one run at once.
        /// </summary>
        private DateTime _nextRemoteProcessing = DateTime.MinValue;

        public NotificationProvider([NotNull] ILogging logging,
                                    [NotNull] IClock clock,
                                    [NotNull] ISettings settings,
                                    [NotNull] IDataProvider dataProvider,
                                    [NotNull] INotificationService notificationService,
                                    [NotNull] IBackgroundThread thread)
        {
            _logging = logging;
            _clock = clock;
            _settings = settings;
            _dataProvider = dataProvider;
            _notificationService = notificationService;
            _thread = thread;
        }

        public event Action<INotification> NotificationReceived;
        public event Action NotificationListUpdated;
        public event Action<INotification> NotificationUpdated;
        public event Action<INotification> NotificationDismissed;

        public Task<IEnumerable<INotification>> GetAsync()
        {
            var tcs = TcsEx<IEnumerable<INotification>>.Asynchronous;

            // Only the first concurrent caller installs its tcs. Later callers receive the
            // in-flight task, so overlapping calls share one store read.
            var otherTask = Interlocked.CompareExchange(ref _getNotificationsTask, tcs, null);
            if (otherTask != null) return otherTask.Task;

            _thread.Run(async () =>
            {
                try
                {
                    _logging.Diagnostic($"NotificationProvider gets all notifications");
                    // Task not awaited deliberately
                    ProcessActiveNotifications(false).Touch();
                    // The result is ordered newest first by ReceivedAt.
                    tcs.TrySetResult(
                    (await _dataProvider.GetNotificationsAsync()).OrderByDescending(o => o.ReceivedAt)
                    );
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                }
                finally
                {
                    // The field is cleared after the result is set, so a call arriving after this
                    // point starts a fresh read.
                    Interlocked.Exchange(ref _getNotificationsTask, null).Touch();
                }
            });
            return tcs.Task;
        }

        public async Task<INotification> GetAsync(Guid id)
        {
            return await _thread.Run(async () =>
            {
                _logging.Diagnostic($"{LogPrefix} get notification with id `{id}`");
                return await _dataProvider.GetNotificationAsync(id);
            });
        }

        public Task ClearCompletedAsync()
        {
	        return _thread.Run(async () =>
	        {
		        _logging.Diagnostic("NotificationProvider clear completed notifications");
		        await _dataProvider.ClearCompletedAsync();
	        });
        }

        public Task ClearAsync()
        {
            return _thread.Run(async () =>
            {
                _logging.Diagnostic("NotificationProvider clear notifications");
                await _dataProvider.ClearAsync();
            });
        }

        /// <summary>
        /// Resolves to null when the notification does not exist or is already completed; see
        /// ReplyAsync.
        /// </summary>
        public Task<INotification> SendReplyAsync(Guid notificationId, string replyWith)
        {
            return _thread.Run(async () =>
            {
                _logging.Diagnostic($"{LogPrefix} wants to send '{replyWith}' for notification '{notificationId}'");
                return await ReplyAsync(notificationId, replyWith);
            });
        }

        public void AutoReply(string replyOption = null)
        {
            // AddNotificationAsync only checks this for blankness, so passing null still turns
            // auto-reply on, using the default text.
            _autoReplyOption = replyOption ?? "Auto reply";
            _logging.Diagnostic($"{LogPrefix} auto-reply with '{replyOption}'");
        }

        public void StopAutoReply()
        {
            _logging.Diagnostic($"{LogPrefix} stops auto-reply");
            _autoReplyOption = null;
        }

        public Task SetReceivers([NotNull] IEnumerable<INotificationReceiver> receivers)
        {
            return _thread.Run(async () =>
            {
                // Materialised before stopping, so the caller's sequence is enumerated once and
                // the logged count matches what gets assigned.
                var receiverList = receivers.ToList();

                _logging.Diagnostic($"{LogPrefix} try to set '{receiverList.Count}' receivers");

                 // StopAsync resolves true only if the provider was running. The receivers are
                 // swapped while stopped, and Start runs again only in that case, so a provider
                 // that was stopped stays stopped.
                 await StopAsync()
                        .ContinueWith(async t =>
                        {
                            _receivers.Clear();
                            _receivers.AddRange(receiverList);
                            _logging.Diagnostic($"{LogPrefix} assigned '{receiverList.Count}' receivers");
                            if (t.Result)
                                await Start();
                        }).Unwrap();
            });
        }

        public IEnumerable<INotificationReceiver> GetReceivers()
        {
            _logging.Diagnostic($"{LogPrefix} gets '{_receivers.Count}' receivers");
            // The live list is returned, so callers holding it see it cleared and refilled by
            // later SetReceivers calls.
            return _receivers;
        }

        public void SetSenders([NotNull] IEnumerable<INotificationSender> senders)
        {
            // The order given here becomes the order in which replies try senders, first entry
            // first.
            var sendersList = senders.ToList();
            _logging.Diagnostic($"{LogPrefix} try to set '{sendersList.Count}' senders");
            _senders.Clear();
            foreach (var sender in sendersList)
            {
                _senders.Add(sender);
                _logging.Diagnostic($"NotificationProvider added {sender.GetType().Name} sender");
            }
        }

        public Task Start()
        {
            return _thread.Run(() =>
            {
                _logging.Diagnostic("NotificationProvider Starting");
                // Repeated Start calls return here, so receivers are never subscribed twice.
                if (_running)
                {
                    _logging.Diagnostic("NotificationProvider is already running");
                    return;
                }
                _running = true;

                foreach (var receiver in _receivers)
                {
                    receiver.NotificationReceived += OnNotificationReceived;
                    receiver.Start();
                }
                // While running, every NotificationUpdated this class raises is also persisted
                // again by OnNotificationUpdated.
                NotificationUpdated += OnNotificationUpdated;

                // The timers are armed after _running is set, because the timer methods refuse to
                // arm while _running is false.
                StartProcessingTimers();
                _logging.Diagnostic("NotificationProvider Started");
            });
        }

        public async Task Stop()
        {
            await StopAsync();
        }

        public void Dispose()
        {
            // Stop is started but not awaited, so Dispose can return before receivers are stopped.
            Stop().Touch();
        }

        public Task ResendUndeliveredNotificationsAsync()
        {
            return _thread.Run(async () =>
            {
                _logging.Diagnostic("NotificationProvider resend undelivered notifications");
                // Keeps completed notifications whose reply never reached Sent, Delivered or
                // Provided and that have not yet expired. For example, with ReceivedAt t=0 and a
                // 60 s ExpireTimeout, a failed reply is retried at t=50 but left alone at t=70.
                var undelivered = (await _dataProvider.GetCompletedNotificationsAsync())
                                  .Where(
                                  d => d.ReplyState != ReplyState.Sent && d.ReplyState != ReplyState.Delivered && d.ReplyState != ReplyState.Provided && d.ReceivedAt.Add(d.ExpireTimeout) > _clock.UtcNow);

                int delivered = 0;
                foreach (var notification in undelivered)
                {
                    // Each notification goes through the whole sender chain again, and its new
                    // state is stored whether or not sending succeeded.
                    var replyState = await ReplyThroughSendersAsync(notification);
                    notification.ReplyState = replyState;
                    var updated = await _dataProvider.TryUpdateNotificationAsync(notification);
                    _logging.Diagnostic($"{LogPrefix} updated ({updated}) notification '{notification.Id}' with reply state '{replyState}'");
                    // Only Sending or Delivered count here, so a pass in which every resend failed
                    // raises no list event.
                    if (replyState == ReplyState.Sending || replyState == ReplyState.Delivered)
                    {
                        delivered++;
                    }
                }

                if (delivered > 0)
                {
                    NotificationListUpdated?.Invoke();
                }
            });
        }

        private async Task<bool> StopAsync()
        {
            return await _thread.Run(() =>
            {
                // Returns false when already stopped, which tells SetReceivers not to restart.
                if (!_running) return false;

                _logging.Diagnostic("NotificationProvider Stopping");
                // The timers are disposed before _running is cleared. A pass still in progress
                // re-checks _running in its continuation and disposes instead of re-arming.
                _processingActiveNotificationsTimer?.Dispose();
                _processingCompletedNotificationsTimer?.Dispose();
                NotificationUpdated -= OnNotificationUpdated;

                foreach (var receiver in _receivers)
                {
                    receiver.NotificationReceived -= OnNotificationReceived;
                    receiver.Stop();
                }

                _running = false;
                _logging.Diagnostic("NotificationProvider Stopped");
                return true;
            });
        }

        private void StartProcessingTimers()
        {
            // Passing true makes fresh timers, disposing any left over from an earlier run.
            StartProcessingActiveNotificationsTimer(true);
            StartProcessingCompletedNotificationsTimer(true);
        }

        private async Task<ReplyState> ReplyThroughSendersAsync(INotification notification)
        {
           // Stays None when there are no senders.
           ReplyState replyState = ReplyState.None;
            foreach (var sender in _senders.ToList())
            {
                var senderName = sender.GetType().Name;

                try
                {
                    _logging.Diagnostic($"{LogPrefix} attempt to reply notification '{notification.Id}' through '{senderName}'");
                    replyState = await sender.Send(notification);

                    _logging.Diagnostic($"{LogPrefix} notification '{notification.Id}' was replied through '{senderName}' with reply state '{replyState}'");
                    // The first Sending or Delivered result ends the loop; any other state moves
                    // on to the next sender, and the last state seen is returned. For example, if
                    // sender A throws (SendingFailed) and B returns Delivered, the result is
                    // Delivered and C is never tried.
                    if (replyState == ReplyState.Sending || replyState == ReplyState.Delivered)
                    {
                        break;
                    }

                }
                catch
                {
                    // A throwing sender does not stop the chain. If it is the last sender,
                    // SendingFailed is the result.
                    replyState = ReplyState.SendingFailed;
                    _logging.Diagnostic($"{LogPrefix} reply of notification '{notification.Id}' failed");
                }
            }
            return replyState;
        }

        private async Task<INotification> ReplyAsync(Guid notificationId, string replyWith)
        {
            var notification = await _dataProvider.GetNotificationAsync(notificationId);
            // Missing or already completed notifications are never replied to twice; the caller
            // gets null.
            if (notification == null || notification.IsCompleted) return null;

            notification.RepliedAt = _clock.UtcNow;
            notification.RepliedWith = replyWith;
            notification.IsCompleted = true;
            // Marked completed with state Sending and saved before contacting senders, so the list
            // shows the reply in progress even if sending is slow or fails.
            notification.ReplyState = ReplyState.Sending;
            if (await _dataProvider.TryUpdateNotificationAsync(notification))
            {
                NotificationListUpdated?.Invoke();
            }

            var replyState = await ReplyThroughSendersAsync(notification);

            notification.ReplyState = replyState;
            // This second save records the final state from the sender chain.
            var updateResult = await _dataProvider.TryUpdateNotificationAsync(notification);
            _logging.Diagnostic($"{LogPrefix} updated ({updateResult}) notification '{notification.Id}' with reply state '{replyState}'");
            if (updateResult)
            {
                NotificationListUpdated?.Invoke();
            }
            return notification;
        }

        private Task ProcessActiveNotifications(bool isTriggerUpdateListener)
        {
            TaskCompletionSource<bool> tcs = TcsEx<bool>.Asynchronous;

            // The same single-flight pattern as GetAsync: overlapping calls share one pass.
            var otherTask = Interlocked.CompareExchange(ref _processActiveNotificationsTask, tcs, null);
            if (otherTask != null) return otherTask.Task;

            _thread.Run(async () =>
            {
                try
                {
                    var notifications =
                        (await _dataProvider.GetActiveNotificationsAsync()).Where(IsNotificationExpired).ToList();
                    _logging.Diagnostic($"{LogPrefix} try to process '{notifications.Count}' active notifications");
                    foreach (var notification in notifications)
                    {
                        // This goes through SendReplyAsync and ReplyAsync, so a notification
                        // completed in the meantime is skipped.
                        await SendReplyAsync(notification.Id, notification.DefaultButton);
                    }

                    // GetAsync passes false because its caller is reading the list anyway. The
                    // timer passes true so listeners refresh after an unattended pass.
                    if (isTriggerUpdateListener && notifications.Any())
                        NotificationListUpdated?.Invoke();

                    tcs.TrySetResult(true);
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                }
                finally
                {
                    Interlocked.Exchange(ref _processActiveNotificationsTask, null).Touch();
                }
            });
            return tcs.Task;
        }

        private Task ProcessCompletedNotifications()
        {
            TaskCompletionSource<bool> tcs = TcsEx<bool>.Asynchronous;

            var otherTask = Interlocked.CompareExchange(ref _processCompletedNotificationsTask, tcs, null);
            if (otherTask != null) return otherTask.Task;

            _thread.Run(async () =>
            {
                try
                {
                    // A zero or negative interval turns cleanup off, and the pass still completes
                    // successfully.
                    if (_settings.ProcessingCompletedNotificationsInterval <= TimeSpan.Zero)
                    {
                        _logging.Diagnostic($"NotificationProvider will not process completed notifications because ProcessingCompletedNotificationsInterval is less or equals with 0");
                        tcs.TrySetResult(true);
                        return;
                    }

                    // For example, with DeleteCompletedNotificationsAfter at 1 h and RepliedAt at
                    // t=0, the first pass after t=1 h deletes it. Completed notifications without
                    // RepliedAt are never removed here.
                    var notifications =
                        (await _dataProvider.GetCompletedNotificationsAsync()).Where(
                            n => n.RepliedAt.HasValue && (n.RepliedAt.Value.Add(_settings.DeleteCompletedNotificationsAfter) < _clock.UtcNow)).ToList();
                    _logging.Diagnostic($"{LogPrefix} try to process '{notifications.Count}' completed notifications");
                    foreach (var notification in notifications)
                    {
                        _logging.Diagnostic($"{LogPrefix} try to delete '{notification.Id}'");
                        var result = await _dataProvider.TryDeleteNotificationAsync(notification.Id);
                        _logging.Diagnostic($"{LogPrefix} delete '{notification.Id}' ({result})");
                    }

                    tcs.TrySetResult(true);
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                }
                finally
                {
                    Interlocked.Exchange(ref _processCompletedNotificationsTask, null).Touch();
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Handles one notification pushed by a receiver. The work is queued on
        /// _remoteUpdatesHandlingQueue and run on _thread, and the returned task completes when
        /// this notification's handling ends.
        /// </summary>
        private Task OnNotificationReceived(INotification notification)
        {
            _logging.Diagnostic($"{LogPrefix} receive notification '{notification.OriginalMessage}'. ProcessingType '{notification.ProcessingType}'");
            return _remoteUpdatesHandlingQueue.DoAsync(() => _thread.Run(async () =>
            {
                // Throttling example: if the previous handling started at t=0 (next allowed at
                // t=1.0) and this one arrives at t=0.3, it waits 0.7 s.
                if (_nextRemoteProcessing > _clock.UtcNow)
                {
                    var nextTime = _nextRemoteProcessing - _clock.UtcNow;
                    _logging.Diagnostic($"{LogPrefix} handling receive notification (after {nextTime:g} due to throttling) '{notification.OriginalMessage}'. ProcessingType '{notification.ProcessingType}'");
                    await Task.Delay(nextTime);
                }
                else
                    _logging.Diagnostic($"{LogPrefix} handling receive notification '{notification.OriginalMessage}'. ProcessingType '{notification.ProcessingType}'");

                // Set after any wait, so handlings start at least one second apart.
                _nextRemoteProcessing = _clock.UtcNow.Add(1.Seconds());

                // Deletes skip acknowledgement and go straight through the serialized modification
                // chain.
                if (notification.ProcessingType == ProcessingType.Delete)
                {
                    _logging.Diagnostic($"NotificationProvider try to delete received notification '{notification.OriginalMessage}'");

                    await ModifyNotificationAsync(() => DeleteNotificationAsync(notification));
                    return;
                }

                // process notification added by message
                bool newMessage = false;
                try
                {
                    // Only Add notifications still within their ExpireTimeout are stored up front.
                    // An expired Add is still acknowledged and then handled by the switch below.
                    if(notification.ProcessingType == ProcessingType.Add && _clock.UtcNow - notification.ReceivedAt < notification.ExpireTimeout)
                    {
                        // Store it before acknowledging on the message-centre in case of connectivity issues.
                        await ModifyNotificationAsync(() => AddNotificationAsync(notification));

                        newMessage = true;
                    }

                    // Every Add and Update is acknowledged, whether or not it was stored above.
                    var acknowledgeResult = await _notificationService.AcknowledgeNotification(notification.OriginalMessage);
                    // A null result ends handling here. A freshly stored notification stays as
                    // first stored, without the acknowledged body, subject or server timestamps,
                    // and an Update is dropped.
                    if (acknowledgeResult == null)
                    {
                        _logging.Diagnostic($"NotificationProvider Acknowledge returned null for '{notification.OriginalMessage}', {(newMessage ? " as the message was 'new' we continue showing it as the server might be unaware of it atm" : "assuming message was unknown and ignoring it.")}");
                        return;
                    }
                    notification.Message = acknowledgeResult.Data.Body;
                    notification.Subject = acknowledgeResult.Data.Subject;
                    notification.MessageId = acknowledgeResult.Data.Guid;

                    var timePreSettingProperties = _clock.UtcNow;
                    // timeSkew is local time minus server time. For example, if the local clock
                    // reads 12:00:05 when the server reports 12:00:00, the skew is +5 s.
                    var timeSkew = acknowledgeResult.ServerTime == null ? TimeSpan.Zero : timePreSettingProperties - acknowledgeResult.ServerTime.Value.ToUniversalTime();

                    if (notification.ProcessingType == ProcessingType.Add || notification.ProcessingType == ProcessingType.Update)
                    {
                        notification.Priority = acknowledgeResult.Data.Priority;
                        if (acknowledgeResult.Expire.HasValue)
                        {
                            // Continuing the example: the server expires at 12:01:00 and local now
                            // is 12:00:05, so 55 s plus 5 s skew gives 60 s, the server's
                            // remaining time.
                            notification.ExpireTimeout = 
                                // Whilst we want to obey the server, we also don't want the clock skew of our clock to be affected.
                                (acknowledgeResult.Expire.Value - timePreSettingProperties) + timeSkew;
                        }

                        // A server-side confirmation turns the notification into a completed,
                        // Delivered one. Server timestamps are shifted onto the local clock by
                        // timeSkew, and an asterisk is appended to the confirmed reply text.
                        if (acknowledgeResult.State.HasFlag(NotificationState.Confirmed) &&
                            acknowledgeResult.ConfirmedAt != null)
                        {
                            notification.IsCompleted = true;
                            // To allow sorting (and in case we acted on it previously - i.e. after reboot/receiving send again)
                            notification.ReceivedAt = acknowledgeResult.Created + timeSkew;
                            notification.RepliedAt = acknowledgeResult.ConfirmedAt + timeSkew;
                            notification.RepliedWith = $"{acknowledgeResult.ConfirmedWith}*";
                            notification.ReplyState = ReplyState.Delivered;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure while acknowledging is only logged. The switch below still runs
                    // with whatever fields were set before the failure.
                    _logging.Diagnostic($"NotificationProvider Got an exception while acknowledging notification '{notification.OriginalMessage}', handling it as-is");
                }

                // Delete has already returned above. Any other processing type matches no case and
                // stores nothing.
                switch (notification.ProcessingType)
                {
                    // When newMessage is false (the Add was expired, or it threw before being
                    // marked new), it is added now. AddNotificationAsync may still skip it as a
                    // duplicate.
                    case ProcessingType.Add:
                        // a new message was stored above, so only the acknowledged details are applied
                        if (newMessage)
                            await ModifyNotificationAsync(() => UpdateNotificationAsync(notification));
                        else
                            await ModifyNotificationAsync(() => AddNotificationAsync(notification));
                            break;
                    // An Update reaching here has passed acknowledgement; UpdateNotificationAsync
                    // merges it into the stored entry, if one is found.
                    case ProcessingType.Update:
                        await ModifyNotificationAsync(() => UpdateNotificationAsync(notification));
                        break;
                }
            }));
        }

        /// <summary>
        /// Subscribed to this class's own NotificationUpdated event while running. It saves the
        /// raised notification again on _thread and refreshes listeners if the save succeeds. The
        /// run is not awaited, so whoever raised the event carries on at once.
        /// </summary>
        private void OnNotificationUpdated(INotification notification)
        {
            _thread.Run(async () =>
            {
                _logging.Diagnostic($"{LogPrefix} try to update updated received notification '{notification.OriginalMessage}' with Id '{notification.Id}'");
                if (await _dataProvider.TryUpdateNotificationAsync(notification))
                {
                    _logging.Diagnostic($"{LogPrefix} updated received notification with Id '{notification.Id}' was updated");
                    NotificationListUpdated?.Invoke();
                    _logging.Diagnostic($"{LogPrefix} in OnNotificationUpdated invoke ({NotificationListUpdated != null}) NotificationListUpdated");
                }
                else
                {
                    _logging.Diagnostic($"{LogPrefix} updated received notification with Id '{notification.Id}' was not updated");
                }
            });
        }

        /// <summary>
        /// Finds the stored entry matching an incoming notification. A MessageId lookup comes
        /// first; otherwise it falls back to the newest unexpired notification with the same
        /// SequenceNumber.
        /// </summary>
        private async Task<INotification> TryGetExistingNotification(INotification notification)
        {
            if (notification.MessageId.HasValue)
            {
                var existingNotification =
                    await _dataProvider.GetNotificationByMessageIdAsync(notification.MessageId.Value);
                // A MessageId hit always wins. For non-Add types a miss returns null here without
                // trying the sequence-number fallback, while an Add miss falls through.
                if (existingNotification != null || notification.ProcessingType != ProcessingType.Add)
                    return existingNotification;
            }

            // Cope with an incredibly "fast" set of old messages coming in.
            return (await _dataProvider.GetNotificationsAsync(notification.SequenceNumber))
                .Where(n => !IsNotificationExpired(n))
                .OrderByDescending(n => n.ReceivedAt)
                .FirstOrDefault();
        }

        /// <summary>
        /// Stores an incoming notification unless an equivalent one exists. It then decides between
        /// silent storage, auto-reply, or a priority-gated NotificationReceived.
        /// </summary>
        private async Task AddNotificationAsync(INotification notification)
        {
            _logging.Diagnostic($"{LogPrefix} try to add received notification '{notification.OriginalMessage}' with Id '{notification.Id}'");
            var existingNotification = await TryGetExistingNotification(notification);
            // A found entry counts as a duplicate only if subject, message and priority all match
            // and it has no button the new one lacks. For example, a stored entry with buttons
            // Yes/No against a new one with only Yes is stored again.
            if (existingNotification != null 
                && (
                    // It differs from the stored notification, so it is stored again.
                    !(existingNotification.Subject == notification.Subject && existingNotification.Message == notification.Message && existingNotification.Priority == notification.Priority)
                    // OR the stored one has buttons that the new one doesn't
                    || (existingNotification.Buttons.Except(notification.Buttons).Any())
                    )
                )
            {
                existingNotification = null;
            }

            if (existingNotification != null)
            {
                _logging.Diagnostic($"{LogPrefix} skip adding because notification({existingNotification.Id}) with MessageId '{existingNotification.MessageId}' already exists");
                return;
            }

            // If the store refuses the add, nothing further happens and no event fires.
            if (!await _dataProvider.TryAddNotificationAsync(notification)) return;

            // Completed notifications, such as ones confirmed on the server, are stored without
            // events or auto-reply.
            if (notification.IsCompleted)
            {
                _logging.Diagnostic($"NotificationProvider skip raising events because is completed");
                return;
            }

            // Auto-reply replaces the priority-based display entirely for this notification.
            if (!string.IsNullOrWhiteSpace(_autoReplyOption))
            {
                await SendReplyAsync(notification.Id, _autoReplyOption);
                NotificationListUpdated?.Invoke();
                return;
            }

            // Each priority checks its own display setting. A priority value without a case here
            // raises no event at all.
            switch (notification.Priority)
            {
                case Priority.Critical:
                    ShowReceivedNotification(notification, _settings.PriorityCriticalShowNotifications.IsAllowed());
                    break;
                case Priority.High:
                    ShowReceivedNotification(notification, _settings.PriorityHighShowNotifications.IsAllowed());
                    break;
                case Priority.Normal:
                    ShowReceivedNotification(notification, _settings.PriorityNormalShowNotifications.IsAllowed());
                    break;

                case Priority.Low:
					ShowReceivedNotification(notification, _settings.PriorityLowShowNotifications.IsAllowed());
					break;
            }
        }

        /// <summary>
        /// Merges an incoming Update (or an acknowledged Add) into the matching stored
        /// notification, field by field. It saves and raises events only if something changed.
        /// </summary>
        private async Task UpdateNotificationAsync(INotification notification)
        {
            _logging.Diagnostic($"NotificationProvider try to update received notification '{notification.OriginalMessage}'");
            var notificationToUpdate = await TryGetExistingNotification(notification);

            // Without a matching stored entry the update is dropped, not turned into an add.
            if (notificationToUpdate == null)
            {
                _logging.Diagnostic($"{LogPrefix} skip update because notification wit Id '{notification.Id}' does not exists");
                return;
            }

            var changed = false;

            // A MessageId is only filled in when missing, never replaced.
            if (!notificationToUpdate.MessageId.HasValue && notification.MessageId.HasValue)
            {
                notificationToUpdate.MessageId = notification.MessageId.Value;
                changed = true;
            }

            // A zero ExpireTimeout counts as not supplied and leaves the stored timeout unchanged.
            if (notification.ExpireTimeout != TimeSpan.Zero && notification.ExpireTimeout != notificationToUpdate.ExpireTimeout)
            {
                notificationToUpdate.ExpireTimeout = notification.ExpireTimeout;
                changed = true;
            }

            // A blank incoming subject or message never erases a stored one.
            if (!string.IsNullOrWhiteSpace(notification.Subject) &&
                notification.Subject != notificationToUpdate.Subject)
            {
                notificationToUpdate.Subject = notification.Subject;
                changed = true;
            }

            if (!string.IsNullOrWhiteSpace(notification.Message) &&
                notification.Message != notificationToUpdate.Message)
            {
                notificationToUpdate.Message = notification.Message;
                changed = true;
            }

            // This can happen on an update, where we previously didn't
            // have the buttons but know the subject/message.
            if (notification.Buttons != null)
            {
                // Blank labels are dropped first, so an all-blank button list changes nothing.
                var buttons = notification.Buttons.Where(button => !string.IsNullOrWhiteSpace(button)).ToList();

                if (buttons.Any() && !notificationToUpdate.Buttons.SequenceEqual(buttons))
                {
                    // The setters are reached through the concrete Notification type, so the
                    // stored object must be a Notification or the cast throws
                    // InvalidCastException.
                    var mutableNotification = (Notification)notificationToUpdate;
                    mutableNotification.Buttons = buttons;
                    mutableNotification.DefaultButton = notification.DefaultButton;
                    changed = true;
                }
            }
            

            // This happens when we answer it on another device
            if (!string.IsNullOrWhiteSpace(notification.RepliedWith) &&
                notification.RepliedWith != notificationToUpdate.RepliedWith)
            {
                // The reply fields, including IsCompleted and ReceivedAt, are copied as a group
                // whenever RepliedWith is new, so the stored entry takes all of the incoming reply
                // values at once.
                notificationToUpdate.IsCompleted = notification.IsCompleted;
                notificationToUpdate.ReceivedAt = notification.ReceivedAt;
                notificationToUpdate.RepliedAt = notification.RepliedAt;
                notificationToUpdate.RepliedWith = notification.RepliedWith;
                notificationToUpdate.ReplyState = notification.ReplyState;
                changed = true;                
            }

            // Nothing is saved and no event fires when every check found the incoming values blank
            // or equal.
            if (changed)
            {
                var updateResult = await _dataProvider.TryUpdateNotificationAsync(notificationToUpdate);
                if (!updateResult)
                {
                    _logging.Diagnostic($"NotificationProvider Updating notification in dataprovider failed!");
                    return;
                }
				// A completed entry raises NotificationDismissed. Otherwise NotificationUpdated is
				// raised, which while running also triggers OnNotificationUpdated to save it again
				// and raise another list update.
				if (notificationToUpdate.IsCompleted)
				{
					NotificationDismissed?.Invoke(notificationToUpdate);
					_logging.Diagnostic($"{LogPrefix} invoke ({NotificationDismissed != null}) NotificationDismissed");
				}
				else
				{
					NotificationUpdated?.Invoke(notificationToUpdate);
					_logging.Diagnostic($"{LogPrefix} invoke ({NotificationUpdated != null}) NotificationUpdated");
				}			

                NotificationListUpdated?.Invoke();
                _logging.Diagnostic($"{LogPrefix} invoke ({NotificationListUpdated != null}) NotificationListUpdated");
            }
        }

        private async Task DeleteNotificationAsync(INotification notification)
        {
            _logging.Diagnostic($"{LogPrefix} try to delete received notification '{notification.OriginalMessage}' with Sequence Number '{notification.SequenceNumber}'");
            // Only the newest stored notification with this sequence number is deleted; older ones
            // sharing the number stay.
            var persistedNotification = (await _dataProvider.GetNotificationsAsync(notification.SequenceNumber)).OrderByDescending(n => n.ReceivedAt).FirstOrDefault();
            if (persistedNotification == null)
            {
                _logging.Diagnostic($"{LogPrefix} notification with Sequence Number '{notification.SequenceNumber}' is not found");
                return;
            }
            if (await _dataProvider.TryDeleteNotificationAsync(persistedNotification.Id))
            {
                _logging.Diagnostic($"{LogPrefix} received notification with Id '{persistedNotification.Id}' was deleted");

                NotificationDismissed?.Invoke(persistedNotification);
                _logging.Diagnostic($"{LogPrefix} invoke ({NotificationDismissed != null}) NotificationDismissed");
            }
        }

        /// <summary>
        /// If display is allowed, NotificationReceived is raised. Otherwise only
        /// NotificationListUpdated fires, so the notification still appears in the list.
        /// </summary>
        private void ShowReceivedNotification(INotification notification, bool show)
        {
            if (show)
            {
                NotificationReceived?.Invoke(notification);
                _logging.Diagnostic($"{LogPrefix} in ShowReceivedNotification invoke ({NotificationReceived != null}) NotificationReceived");
            }
            else
            {
                NotificationListUpdated?.Invoke();
                _logging.Diagnostic($"{LogPrefix} in ShowReceivedNotification invoke ({NotificationListUpdated != null}) NotificationListUpdated");
            }
        }

        /// <summary>
        /// For example, ReceivedAt t=0 with a 30 s ExpireTimeout is not expired at t=30 but is at
        /// t=31.
        /// </summary>
        private bool IsNotificationExpired(INotification notification) => notification.ReceivedAt.Add(notification.ExpireTimeout) < _clock.UtcNow;

        /// <summary>
        /// Runs store modifications one after another, in call order. Each call waits for the
        /// previous call's task before running its own function.
        /// </summary>
        private async Task ModifyNotificationAsync(Func<Task> function)
        {
            TaskCompletionSource<object> tcs = TcsEx<object>.Asynchronous;
            // Example: call A swaps in TA and awaits the prior task. Call B then swaps in TB and
            // awaits TA, so B's function starts only after A's finally completes TA.
            var previous = Interlocked.Exchange(ref _lastNotificationModificationTask, tcs.Task);
            await previous;
            try
            {
                await function();
            }
            finally
            {
                // Completing in finally keeps the chain moving even when the function throws.
                // Because these tasks only get SetResult, a failed modification does not fault the
                // next caller's await.
                tcs.SetResult(null);
            }
        }

        /// <summary>
        /// Arms or re-arms the timer that runs ProcessActiveNotifications. When stopped, or when
        /// the interval is zero or negative, it disposes the timer instead, which ends the cycle.
        /// </summary>
        private void StartProcessingActiveNotificationsTimer(bool newTimer)
        {
            if (!_running || _settings.ProcessingActiveNotificationsInterval <= TimeSpan.Zero)
            {
                _processingActiveNotificationsTimer?.Dispose();
                return;
            }
            // false keeps the existing timer and only re-arms it; true replaces it.
            if (newTimer)
            {
                _processingActiveNotificationsTimer?.Dispose();
                _processingActiveNotificationsTimer = _clock.CreateTimer(() =>
                {
                    _logging.Diagnostic($"NotificationProvider trigger timeout action for processing active notification timer");
                    // ContinueWith runs whether the pass succeeded or faulted, so a failing pass
                    // still re-arms the timer.
                    ProcessActiveNotifications(true).ContinueWith(t => StartProcessingActiveNotificationsTimer(false));
                });
            }

            _processingActiveNotificationsTimer.Change(_settings.ProcessingActiveNotificationsInterval);
            _logging.Diagnostic($"{LogPrefix} changed timeout for processing active notification timer with '{_settings.ProcessingActiveNotificationsInterval}'");
        }

        /// <summary>
        /// Same scheme as the active-notification timer, driving ProcessCompletedNotifications with
        /// its own interval setting.
        /// </summary>
        private void StartProcessingCompletedNotificationsTimer(bool newTimer)
        {
            if (!_running || _settings.ProcessingCompletedNotificationsInterval <= TimeSpan.Zero)
            {
                _processingCompletedNotificationsTimer?.Dispose();
                return;
            }
            if (newTimer)
            {
                _processingCompletedNotificationsTimer?.Dispose();
                _processingCompletedNotificationsTimer = _clock.CreateTimer(() =>
                {
                    _logging.Diagnostic($"NotificationProvider trigger timeout action for processing completed notification timer");
                    ProcessCompletedNotifications().ContinueWith(t => StartProcessingCompletedNotificationsTimer(false));
                });
            }

            _processingCompletedNotificationsTimer.Change(_settings.ProcessingCompletedNotificationsInterval);
            _logging.Diagnostic($"{LogPrefix} changed timeout for processing completed notification timer with '{_settings.ProcessingCompletedNotificationsInterval}'");
        }
    }
}

namespace MiroNor.Common.Droid.Notifiers {
    using MiroNor.Common.Annotations;
    using MiroNor.Common.Application.Threading;
    using MiroNor.Common.Collections;
    using MiroNor.Common.Device;
    using MiroNor.Common.Droid.Application;
    using MiroNor.Common.Droid.Notification;
    using MiroNor.Common.Extensions;
    using MiroNor.Common.Log;
    using MiroNor.Common.Notification;
    using MiroNor.Common.Notifiers;
    using MiroNor.Common.PushNotification;
    using MiroNor.Common.Timing;
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Android.App;
    using Android.Content;
    using Android.Media;
    using Android.OS;

    using AndroidX.Core.App;
    using AndroidX.Core.Content;

    using AppContext = Android.App.Application;

    using ResultCode = Android.App.Result;

    using ITimer = MiroNor.Common.Timing.ITimer;

    /// <summary>
    ///     An implementation of the <c>INotifier</c> interface that uses device capabilities for
    ///     displaying a notification banner with appropriate title and message.
    /// </summary>
    /// <threadsafety static="true" instance="true" />
    public sealed class SystemNotificationNotifier :
        IActionableNotifier,
        IResolvableNotifier,
        INotifier,
        IPnsHandler {

        /// <summary>
        /// The content command goes into the intent extras and into _notificationContentCommands.
        /// CustomActionReceiver reads it from the dictionary.
        /// </summary>
        private const string NotificationContentIntentCommandBundleExtraKey = "notification_content_command";

        /// <summary>
        /// The application context. Every receiver is registered and unregistered on this same
        /// context.
        /// </summary>
        private Context _context;
        private readonly IUIThread _uiThread;
        private readonly ILogging _logging;
        private readonly IAudioPlayer _player;
        private readonly IClock _clock;

        /// <summary>
        ///     The key to register the default action of the notification.
        /// </summary>
        public const string DEFAULT_ACTION = "DEFAULT_ACTION";

        /// <summary>
        ///     The key to register a handler for the dismissal of a notification.
        /// </summary>
        public const string DISMISSED_ACTION = "DISMISSED";

        /// <summary>
        ///     The initial <see cref="T:int"/> value for the platform notification indicator.
        /// </summary>
        private int _nextId = 1;

        /// <summary>
        ///     The scheduled notification timers bound to notification IDs.
        /// </summary>
        private readonly ConcurrentDictionary<int, ITimer> _notificationTimers = new ConcurrentDictionary<int, ITimer>();

        /// <summary>
        ///     The custom action receivers bound to notification IDs.
        /// </summary>
        private readonly ConcurrentDictionary<int, CustomActionReceiver> _notificationBroadcastReceivers = new ConcurrentDictionary<int, CustomActionReceiver>();

        /// <summary>
        ///     The content press commands bound to notification IDs.
        /// </summary>
        private readonly ConcurrentDictionary<int, string> _notificationContentCommands = new ConcurrentDictionary<int, string>();

        /// <summary>
        ///     The response callbacks bound to notification IDs.
        /// </summary>
        private readonly ConcurrentDictionary<int, Func<Task<bool>>> _notificationResolvers = new ConcurrentDictionary<int, Func<Task<bool>>>();

        /// <summary>
        ///     The cache to remember notification IDs by their GUIDs to allow updating notifications
        /// </summary>
        private readonly Cache<Guid, int> _notificationsCache = new Cache<Guid, int>(30.Minutes());

        /// <summary>
        ///     The cache to remember notification IDs by their collapse keys to allow collapsing notifications
        /// </summary>
        private readonly Cache<string, int> _notificationsCollapseKeyCache = new Cache<string, int>(30.Minutes());

        /// <summary>
        ///     The registered notification templates.
        /// </summary>
        private readonly ConcurrentDictionary<string, IActionableNotificationTemplate> _templates
            = new ConcurrentDictionary<string, IActionableNotificationTemplate>();

        /// <summary>
        ///     Initializes a new instance of the <see cref="SystemNotificationNotifier"/> class.
        /// </summary>
        /// <param name="uiThread">
        ///     The UI thread of the app.
        /// </param>
        /// <param name="logging">
        ///     The logging facilities of the app.
        /// </param>
        /// <param name="pnsReceiver">
        ///     The receiver of mobile platform notifications.
        /// </param>
        /// <param name="player">
        ///     The audio player of the app.
        /// </param>
        /// <param name="clock">
        ///     The clock of the system.
        /// </param>
        public SystemNotificationNotifier(
                IUIThread uiThread,
                ILogging logging,
                IPnsReceiver pnsReceiver,
                IAudioPlayer player,
                IClock clock) {
            _uiThread = uiThread;
            _logging = logging;
            _player = player;
            _clock = clock;
            // The application context rather than an activity, so this notifier does not hold on
            // to any UI instance.
            _context = AppContext.Context;

            _logging.Diagnostic("Registering for 'localNotification' PNS message type...");
            // From here on, PNS payloads of type "localNotification" are delivered to OnReceive.
            pnsReceiver.Register("localNotification", this);
        }

        /// <summary>
        ///     Generates the notification for the user.
        /// </summary>
        /// <param name="notification">
        ///     The notification to generate the notification for.
        /// </param>
        /// <param name="resolve">
        ///     The function to call when user responds to the notification.
        /// </param>
        /// <param name="scheduledTime">
        ///     The time to generate the notification.
        /// </param>
        private void Notify(
                INotification notification,
                Func<Task<bool>> resolve,
                DateTime? scheduledTime) {
            // Dismiss earlier notification that this one updates (if any)
            int notificationId;
            // The earlier notification is dismissed before the foreground check. A suppressed
            // update therefore still removes the one it replaces.
            if (_notificationsCache.TryRemove(notification.Id, out notificationId)) {
                DismissNotification(notificationId);
            }

            // Dismiss earlier notification that this one collapses (if any)
            if (!string.IsNullOrWhiteSpace(notification.CollapseKey) && _notificationsCollapseKeyCache.TryRemove(notification.CollapseKey, out notificationId)) {
                DismissNotification(notificationId);
            }

            // Skip showing this notification if flag for suppressing while in foreground is on
            if (notification.Options.HasFlag(NotificationOptions.SuppressWhenAppIsInForeground) && !IsApplicationInTheBackground()) {
                _logging.Diagnostic($"[SystemNotificationNotifier] Silently ignoring notification ({notification.Title}/{notification.Description}) as app is in foreground and notification was flagged to be suppressed");
                return;
            }

            int id = GetNotificationIdFor(notification);
            _notificationResolvers[id] = resolve;

            // Remember this notification for updating
            if (notification.Id != Guid.Empty) {
                // The TryRemove above has cleared this key, so GetOrAdd stores the new id.
                // Guid.Empty is skipped so notifications without an id do not share one entry.
                _notificationsCache.GetOrAdd(notification.Id, id);
            }

            // Remember this notification for collapsing
            if (!string.IsNullOrWhiteSpace(notification.CollapseKey)) {
                // Maps the collapse key to the newest id. The next notification with the same key
                // dismisses this one.
                _notificationsCollapseKeyCache.GetOrAdd(notification.CollapseKey, id);
            }

            if (scheduledTime.HasValue) {
                // Skip scheduling notification if it is happening now-ish
                var butNow = _clock.UtcNow.Add((1).Seconds());
                if (scheduledTime.Value > butNow) {
                    ScheduleNotification(id, notification, scheduledTime.Value);
                    return;
                }
            }

            ShowNotification(id, notification);
        }

        private int GetNotificationIdFor(INotification notification) {
            // Interlocked gives concurrent callers distinct ids. The increment happens before the
            // read, so the first id handed out is 2.
            int GetNextNotificationId() {
                var id = Interlocked.Increment(ref _nextId);

                // Base service notification ID is 1234, avoid colliding with that...
                if (id == BaseApplication.AppStatusNotificationId) {
                    return GetNextNotificationId();
                }

                return id;
            }

            // A custom notification with a positive Id always reuses that system notification
            // slot. Zero or negative ids fall back to the counter.
            if (notification is IHasCustomNotification hasCustomNotification && hasCustomNotification.Id > 0) {
                return hasCustomNotification.Id;
            }

            return GetNextNotificationId();
        }

        /// <summary>
        ///     Schedules the notification for generation.
        /// </summary>
        /// <param name="notificationId">
        ///     The pre-generated notification ID.
        /// </param>
        /// <param name="notification">
        ///     The notification to schedule.
        /// </param>
        /// <param name="scheduledTime">
        ///     The time to display this notification.
        /// </param>
        private void ScheduleNotification(int notificationId, INotification notification, DateTime scheduledTime) {
            // Dispose of existing timer firing for that notification ID
            if (_notificationTimers.TryRemove(notificationId, out var notificationTimer)) {
                // Dispose failures are swallowed so rescheduling always goes ahead.
                try {
                    notificationTimer.Dispose();
                } catch {
                }
            }

            // Declared first so the callback can pass its own timer to TryRemove together with the
            // id.
            ITimer newTimer = null!;
            newTimer = _clock.CreateTimer(() => {
                _notificationTimers.TryRemove(notificationId, newTimer);
                ShowNotification(notificationId, notification);
            }, scheduledTime);

            _notificationTimers[notificationId] = newTimer;
        }

        /// <summary>
        ///     Immediately shows a notification
        /// </summary>
        /// <param name="notificationId">
        ///     The pre-generated notification ID
        /// </param>
        /// <param name="notification">
        ///     The notification to schedule.
        /// </param>
        private void ShowNotification(int notificationId, INotification notification) {
            IActionableNotification? actionableNotification = notification as IActionableNotification;
            IResolvableNotification? resolvableNotification = notification as IResolvableNotification;

            bool hasActions = actionableNotification != null;
            bool resolvable = resolvableNotification != null;
            bool customNotification = notification is IHasCustomNotification;

            // One filter collects every action string for this notification: dismissal, default
            // and each template action, all prefixed with the id.
            var filter = new IntentFilter();

            // A new receiver is made for each show. AddOrUpdate cancels any previous receiver for
            // the same id, which unregisters it and stops its sound, before replacing it.
            var customReceiver = new CustomActionReceiver(this, notificationId, resolvableNotification);
            _notificationBroadcastReceivers.AddOrUpdate(notificationId,
                    _ => customReceiver,
                    (_, curr) => {
                        curr.Cancel();
                        return customReceiver;
                    });

            var deleteIntent = new Intent();
            // Action strings have the form "{id}_{action}", e.g. "7_DISMISSED". The receiver
            // splits at the first underscore to recover the action.
            filter.AddAction($"{notificationId}_{DISMISSED_ACTION}");
            deleteIntent.SetAction($"{notificationId}_{DISMISSED_ACTION}");
            var bundle = new Bundle();
            bundle.PutInt("notificationId", notificationId);
            if (actionableNotification != null) {
                bundle.PutString("template", actionableNotification.Template.Key);
            }

            deleteIntent.PutExtras(bundle);
            // All pending intents use request code 0. The "{id}_{action}" action is what keeps
            // them apart.
            var deleteIntentPendingIntent = PendingIntent.GetBroadcast(
                _context,
                0,
                deleteIntent,
                PendingIntentFlags.Immutable);

            var contentIntent = new Intent();
            filter.AddAction($"{notificationId}_{DEFAULT_ACTION}");
            contentIntent.SetAction($"{notificationId}_{DEFAULT_ACTION}");
            var contentBundle = new Bundle();
            contentBundle.PutInt("notificationId", notificationId);
            if (actionableNotification != null) {
                contentBundle.PutString("template", actionableNotification.Template.Key);
            }
            // The else branch clears a command left behind by an earlier notification that used
            // the same id.
            if (customNotification && !string.IsNullOrWhiteSpace(((IHasCustomNotification)notification).ContentPressCommand)) {
                contentBundle.PutString(NotificationContentIntentCommandBundleExtraKey, ((IHasCustomNotification)notification).ContentPressCommand);
                _notificationContentCommands[notificationId] = ((IHasCustomNotification)notification).ContentPressCommand;
            } else {
                _notificationContentCommands.TryRemove(notificationId, out _);
            }
            contentIntent.PutExtras(contentBundle);
            var contentIntentPendingIntent =
                PendingIntent.GetBroadcast(
                    _context,
                    0,
                    contentIntent,
                    PendingIntentFlags.Immutable);

            // The notification's own sound wins over the template's. Only NotificationSound values
            // count; any other sound type yields null and the default sound is used.
            var notificationSound = (notification.Sound ?? actionableNotification?.Template.Sound) as NotificationSound;


            NotificationCompat.Builder notificationBuilder;
            // Plain notifications go to the "LocalNotifications" channel. Their icon comes from
            // BaseApplication when the app is one, otherwise SettingsIcon.
            if (!customNotification) {
                notificationBuilder =
                        new NotificationCompat.Builder(_context, "LocalNotifications")
                            .SetContentTitle(notification.Title)
                            .SetContentText(notification.Description)
                            .SetContentIntent(contentIntentPendingIntent)
                            .SetDeleteIntent(deleteIntentPendingIntent)
                            .SetSmallIcon((_context.ApplicationContext as BaseApplication)?.NotificationSmallIcon ?? Resource.Drawable.SettingsIcon);
            } else {
                notificationBuilder = ((IHasCustomNotification)notification).Get(contentIntentPendingIntent, deleteIntentPendingIntent);
            }

            if (notificationSound != null) {
                var soundUri = RingtoneManager.GetDefaultUri(RingtoneType.Alarm);
                _logging.Diagnostic($"Set sound to {notificationSound.Uri}");
                // Playback is tied to NotificationHandled, so it stops when the receiver is
                // cancelled on dismissal or replacement.
                _player.PlaySound(notificationSound.ToSound(), null, customReceiver.NotificationHandled);

                // Vibrate only, the sound is played by the audio player
                notificationBuilder = notificationBuilder.SetDefaults(NotificationCompat.DefaultVibrate);
            } else {
                // Use the default sound and vibration
                notificationBuilder = notificationBuilder.SetDefaults(NotificationCompat.DefaultSound | NotificationCompat.DefaultVibrate);
                _logging.Diagnostic("Not setting sound!");
            }

            // If we have actions, add each action
            if (hasActions) {
                var actions = actionableNotification!.Template.Actions;
                foreach (var action in actions) {
                    var actionIntentKey = $"{notificationId}_{action.Key}";
                    var customIntent = new Intent();
                    customIntent.SetAction(actionIntentKey);
                    var customBundle = new Bundle();
                    customBundle.PutInt("notificationId", notificationId);
                    customBundle.PutString("template", actionableNotification!.Template.Key);
                    customIntent.PutExtras(customBundle);
                    var customIntentPendingIntent = PendingIntent.GetBroadcast(_context, 0, customIntent, PendingIntentFlags.Immutable);
                    // Icon 0 adds the action button without an icon.
                    notificationBuilder.AddAction(0, action.Caption, customIntentPendingIntent);
                    filter.AddAction(actionIntentKey);
                }
            }
            // Not exported, so only broadcasts from this app reach it. It stays registered until
            // DismissNotification or a replacement cancels it.
            ContextCompat.RegisterReceiver(_context, customReceiver, filter, ContextCompat.ReceiverNotExported);

            var notificationManager = NotificationManagerCompat.From(_context);
            _logging.Diagnostic($"[SystemNotificationNotifier] Showing notification ({notificationId}) {(resolvable ? "default action," : "")} {(hasActions ? "actions," : "")} title:{notification.Title}");
            // Notifying with an id that is already shown replaces that notification.
            notificationManager.Notify(notificationId, notificationBuilder.Build());
        }

        /// <summary>
        ///     Generates the notification for the user.
        /// </summary>
        /// <param name="notification">
        ///     The notification to generate the notification for.
        /// </param>
        /// <param name="resolve">
        ///     The function to call when user responds to the notification.
        /// </param>
        public void Notify(INotification notification, Func<Task<bool>> resolve) {
            Notify(notification, resolve, null);
        }

        /// <summary>
        ///     Notifies the user via a system notification or some variant thereof.
        /// </summary>
        /// <param name="notification">
        ///     The resolvable notification to display.
        /// </param>
        public void Notify(IResolvableNotification notification) {
            Notify(notification, notification.TryResolve);
        }

        /// <summary>
        ///     Notifies the user via a system notification or some variant thereof.
        /// </summary>
        /// <param name="notification">
        ///     The resolvable notification to display.
        /// </param>
        /// <param name="scheduledTime">
        ///     The time to display the notification.
        /// </param>
        public void Notify(IResolvableNotification notification, DateTime? scheduledTime) {
            Notify(notification, notification.TryResolve, scheduledTime);
        }

        /// <summary>
        ///     Does nothing, as system notifications are action based and thus require the default action
        ///     rather than call-backs.
        /// </summary>
        public Task Notify(string message) {
            // Touches _context only; a plain message produces no system notification.
            var _ = _context;
            return TaskEx.Completed;
        }

        /// <summary>
        ///     Removes any system notification related to specified resolvable notification.
        /// </summary>
        /// <param name="notification">
        ///     The resolvable notification to withdraw.
        /// </param>
        public void Withdraw(IResolvableNotification notification) {
            // Dismiss earlier notification that this one updates (if any)
            int notificationId;
            // Same dismissal steps as at the start of Notify, without showing anything new.
            if (_notificationsCache.TryRemove(notification.Id, out notificationId)) {
                DismissNotification(notificationId);
            }

            // Dismiss earlier notification that this one collapses (if any)
            if (!string.IsNullOrWhiteSpace(notification.CollapseKey) && _notificationsCollapseKeyCache.TryRemove(notification.CollapseKey, out notificationId)) {
                DismissNotification(notificationId);
            }
        }

        /// <summary>
        /// Clears all per-id state in order: pending timer, content command, resolver, receiver,
        /// and finally the visible notification. The Guid and collapse-key caches are left to the
        /// callers.
        /// </summary>
        private void DismissNotification(int notificationId) {
            _logging.Diagnostic($"[SystemNotificationNotifier] Cancelling notification with id {notificationId}...");

            // Remove active scheduled notification (if any)
            if (_notificationTimers.TryRemove(notificationId, out var notificationTimer)) {
                try {
                    notificationTimer.Dispose();
                } catch {
                }
            }

            _notificationContentCommands.TryRemove(notificationId, out _);
            _notificationResolvers.TryRemove(notificationId, out _);

            // Unregister parent receiver
            if (_notificationBroadcastReceivers.TryRemove(notificationId, out var receiver)) {
                // Errors from cancelling or unregistering are swallowed so the notification below
                // is still cancelled.
                try {
                    receiver.Cancel();
                    _context.UnregisterReceiver(receiver);
                } catch {
                }
            }

            // Dismiss generated notification (if any)
            (_context.GetSystemService(AppContext.NotificationService) as NotificationManager)?.Cancel(notificationId);
        }

        /// <summary>
        /// Counts as background unless this process's importance is exactly Foreground, so visible
        /// or service importance also counts as background.
        /// </summary>
        private static bool IsApplicationInTheBackground() {
            var appProcessInfo = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(appProcessInfo);
            return appProcessInfo.Importance != Importance.Foreground;
        }

        /// <summary>
        ///     Registers actionable notification template with this notifier for potential later use in notifications created by PNS.
        /// </summary>
        /// <param name="template">
        ///     The template to register.
        /// </param>
        public void RegisterTemplate(IActionableNotificationTemplate template) {
            _logging.Diagnostic("[SystemNotificationNotifier] Registering template " + template.Key);
            // The first template registered for a key wins; later ones with the same key are
            // ignored.
            _templates.GetOrAdd(template.Key, template);
        }

        /// <summary>
        ///     Notifies the user via a system notification or some variant thereof.
        /// </summary>
        /// <param name="notification">
        ///     The actionable notification to display.
        /// </param>
        /// <param name="scheduledTime">
        ///     The optional time to schedule the notification at.
        /// </param>
        public void Notify(IActionableNotification notification, DateTime? scheduledTime = null) {
            // The cast routes to the resolvable overload, so the notification's own TryResolve
            // becomes its resolver.
            Notify((IResolvableNotification)notification, scheduledTime);
        }

        public async Task OnReceive(IPayload payload) {
            _logging.Diagnostic("[SystemNotificationNotifier] Received PNS payload");

            if (!(payload is IPayloadWithNotification notificationPayload)) {
                _logging.Diagnostic("[SystemNotificationNotifier] Got PNS payload without notification part, bailing out");
                return;
            }

            // Missing keys give "", so title and body may be empty. The collapse key falls back to
            // the category.
            var title = notificationPayload.Notification.TryGetValue("title", out var titleObj) ? titleObj.ToString() : "";
            var description = notificationPayload.Notification.TryGetValue("body", out var descriptionObj) ? descriptionObj.ToString() : "";
            var category = notificationPayload.Notification.TryGetValue("category", out var categoryObj) ? categoryObj.ToString() : "";
            var collapseKey = notificationPayload.Notification.TryGetValue("collapseKey", out var collapseKeyObj) ? collapseKeyObj.ToString() : category;

            // With no category, or one without a registered template, a plain notification is
            // shown whose resolver just returns true.
            if (string.IsNullOrWhiteSpace(category) || !_templates.TryGetValue(category, out var template)) {
                _logging.Diagnostic("[SystemNotificationNotifier] Got PNS with title:" + title + ", body:" + description + ", category:" + category + ", collapseKey:" + collapseKey);
                Notify(new MiroNor.Common.Notification.Notification {
                    Title = title!,
                    Description = description!,
                    CollapseKey = collapseKey!
                }, () => Task.FromResult(true));
                return;
            }

            _logging.Diagnostic("[SystemNotificationNotifier] Got PNS with title:" + title + ", body:" + description + ", category:" + category + ", collapseKey:" + collapseKey + ", found template to show the notification...");
            var actionNotification = new ActionableNotification(template) {
                Title = title!,
                Description = description!,
                CollapseKey = collapseKey!
            };
            Notify(actionNotification);
        }

        /// <summary>
        ///     An implementation of the <see cref="BroadcastReceiver" /> abstract type that
        ///     handles responses the system notifications of this type.
        /// </summary>
        [BroadcastReceiver]
        public class CustomActionReceiver : BroadcastReceiver {

            /// <summary>
            /// These fields are set only by the three-argument constructor. An instance made by the
            /// parameterless constructor, which Android needs in order to instantiate a receiver,
            /// has them all null.
            /// </summary>
            [NotNull]
            private readonly SystemNotificationNotifier _owner;
            private readonly int _notificationId;
            [CanBeNull]
            private readonly IResolvableNotification _resolvableNotification;
            [NotNull]
            private readonly Context _context;
            [NotNull]
            private readonly ILogging _logging;
            [NotNull]
            private readonly CancellationTokenSource _cts;

            /// <summary>
            ///     Initializes a new default instance of the <see cref="CustomActionReceiver"/> class.
            /// </summary>
            public CustomActionReceiver() {
            }

            /// <summary>
            ///     Initializes a new instance of the <see cref="CustomActionReceiver"/> class.
            /// </summary>
            /// <param name="owner">
            ///     The notifier that owns this receiver.
            /// </param>
            /// <param name="notificationId">
            ///     The ID of the notification this receiver is assigned to.
            /// </param>
            /// <param name="resolvableNotification">
            ///     The notifications this handler is bound to
            /// </param>
            public CustomActionReceiver(SystemNotificationNotifier owner, int notificationId, [CanBeNull] IResolvableNotification resolvableNotification) {
                _owner = owner;
                _notificationId = notificationId;
                _resolvableNotification = resolvableNotification;
                _context = owner._context;
                _logging = _owner._logging;
                _cts = new CancellationTokenSource();
            }

            /// <summary>
            ///     <c>CancellationToken</c> that is cancelled when receiver is Cancel()'ed. Useful
            ///     add to sound playback.
            /// </summary>
            public CancellationToken NotificationHandled => _cts.Token;

            /// <summary>
            ///     Unregisters this receiver from owning notification manager's context.
            /// </summary>
            public void Cancel() {
                // Cancelling the token also stops any sound playback tied to NotificationHandled.
                if (!_cts.IsCancellationRequested) {
                    _cts.Cancel();
                }

                _context.UnregisterReceiver(this);
            }

            /// <summary>
            ///     Handles the receiving of intent.
            /// </summary>
            /// <param name="context">
            ///     The <see cref="Context"/> in which the receiver is running.
            /// </param>
            /// <param name="intent">
            ///     The intent being received.
            /// </param>
            public override void OnReceive(Context context, Intent intent) {
                _logging.Diagnostic("[SystemNotificationNotifier] Handling response...");

                var bnd = intent.Extras;
                // Splits at the first underscore only, so action keys may contain underscores:
                // "7_MY_ACTION" gives "MY_ACTION". Without any underscore the whole action is
                // used.
                var actionSplitCoordinates = intent.Action.Split('_', 2);
                var intentAction = actionSplitCoordinates.Length > 1 ? actionSplitCoordinates[1] : intent.Action;
                // Every intent built by ShowNotification carries extras, so intents without them
                // are ignored.
                if (bnd == null || bnd.IsEmpty) {
                    return;
                }

                var templateKey = bnd.GetString("template", "");
                // -1 when the extra is missing, which never matches a receiver for a positive id.
                var notificationId = bnd.GetInt("notificationId", -1);

                if (notificationId != _notificationId) {
                    // This broadcast was not for us
                    _logging.Diagnostic($"[SystemNotificationNotifier] Got intent for notification {notificationId}, our receiver handles notification {_notificationId}. Skipping it...");
                    return;
                }

                // Read before DismissNotification, which removes both entries.
                _owner._notificationContentCommands.TryGetValue(_notificationId, out var storedContentCommand);
                _owner._notificationResolvers.TryGetValue(_notificationId, out var storedResolve);

                try {
                    // The foreground-service status notification is never dismissed by a response.
                    if (notificationId != BaseApplication.AppStatusNotificationId) {
                        _owner.DismissNotification(notificationId);
                    }

                    var remove = intentAction == DISMISSED_ACTION;
                    // A content tap only takes this branch when a command was stored; otherwise it
                    // falls through to the template and resolve branches.
                    var resolve = intent.Action == ($"{_notificationId}_" + DEFAULT_ACTION) && !string.IsNullOrWhiteSpace(storedContentCommand);

                    if (remove) {
                        _logging.Diagnostic("[SystemNotificationNotifier] Notification was dismissed...");
                    } else if (resolve) {
                        var contentCommand = storedContentCommand ?? "";
                        if (string.IsNullOrWhiteSpace(contentCommand)) {
                            _logging.Diagnostic($"[SystemNotificationNotifier] Notification got interaction via content, command for execution was not found");
                            return;
                        }
                        if (NotificationContentCommand.IsStartActivityCommand(contentCommand)) {
                            var activityName = NotificationContentCommand.GetStartActivityClassName(contentCommand);
                            _logging.Diagnostic("[SystemNotificationNotifier] Notification got interaction via content, executing start of activity `" + activityName + "`");
                            Intent activityIntent = new Intent(context, Java.Lang.Class.ForName(activityName));
                            activityIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop | ActivityFlags.ClearTop);
                            context.StartActivity(activityIntent);
                        }
                    } else if (!string.IsNullOrWhiteSpace(templateKey)) {
                        _owner._templates.TryGetValue(templateKey, out var template);
                        // The default action maps to the template action flagged Default; any
                        // other action maps to the one with the same key.
                        var action = intentAction == DEFAULT_ACTION ? template?.Actions.FirstOrDefault(a => a.Options.HasFlag(NotificationActionOptions.Default)) : template?.Actions.FirstOrDefault(a => a.Key == intentAction);

                        if (action != null) {
                            _logging.Diagnostic("[SystemNotificationNotifier] Notification was initiated as an actionable notification, found the action '" + action.Key + "', executing the handler...");
                            template!.HandleResponse(_resolvableNotification!, action.Key);
                        } else if (_resolvableNotification != null) {
                            _logging.Diagnostic("[SystemNotificationNotifier] Notification was initiated as an actionable notification, the action '" + intentAction + "' was not found, executing resolve on the notification...");
                            _resolvableNotification.TryResolve();
                        } else {
                            _logging.Diagnostic("[SystemNotificationNotifier] Notification was initiated as an actionable notification, the action '" + intentAction + "' was not found, and no further execution is possible.");
                        }
                    } else if (_resolvableNotification != null) {
                        _logging.Diagnostic("[SystemNotificationNotifier] Notification was not initiated as an actionable notification, executing resolve on it...");
                        _resolvableNotification.TryResolve();
                    } else if (storedResolve != null) {
                        _logging.Diagnostic("[SystemNotificationNotifier] Notification was not initiated as a resolvable notification, executing its response callback...");
                        storedResolve();
                    } else {
                        _logging.Diagnostic("[SystemNotificationNotifier] Notification was not initiated with any feedback...");
                    }
                } catch (Exception e) {
                    // Any handler failure is logged at Diagnostic level and goes no further than
                    // this method.
                    _logging.Diagnostic("[SystemNotificationNotifier] Got an exception during handling response for notification: " + e.GetDescriptiveMessage());
                } finally {
                    _logging.Diagnostic("[SystemNotificationNotifier] Completed processing response for notification");
                }
            }
        }
    }
}

/*
 * Runs the notification backend as an Android started service kept in the foreground, and relays
 * the backend's events to the application object and the shared notification list view model.
 * Static Start and Stop save a stopped flag in private shared preferences before starting or
 * stopping the service. OnStartCommand checks that flag, so a sticky restart by the system after
 * Stop does nothing. OnCreate resolves dependencies from the service locator and subscribes to the
 * backend events. OnDestroy removes those subscriptions and stops the backend. The handlers resync
 * the view model before showing alerts, change the volume by call state, or pass dismissals on to
 * the application.
 */
namespace MiroNor.NotificationReceiver.Droid.Background;

using Android.App;
using Android.Content;
using Android.OS;
using Common.Application.Threading;
using Common.Device;
using Common.Dependencies;
using Common.Droid.Extensions;
using Common.Extensions;
using Common.Log;
using MiroNor.NotificationReceiver.Portable;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.NotificationReceiver.Portable.Settings;
using MiroNor.NotificationReceiver.Portable.ViewModels;
using System;
using System.Threading.Tasks;
using Application = Android.App.Application;

[Service]
public sealed class BackgroundService : Service
{
    MiroNor.Common.Timing.ITimer _wifiDisconnectionTimer;
    NotificationReceiverApplication _application;

    IBackgroundService _service;
    NotificationListViewModel _notificationListViewModel;
    ISettings _settings;

    ILogging _logContext;
    IUIThread _uiThread;

    /// <summary>
    /// Shared preferences are fetched again on each access from a file named after this type's full
    /// name, so the flag survives process restarts.
    /// </summary>
    static ISharedPreferences Preferences => Application.Context.GetSharedPreferences(typeof(BackgroundService).FullName, FileCreationMode.Private);

    static bool IsStopped
    {
        get
        {
            // Defaults to true, so until Start has run once, any start the system makes is refused
            // by OnStartCommand.
            return Preferences.GetBoolean("IsStopped", true);
        }
        set
        {
            // Commit writes synchronously, so the flag is saved before the following StartService
            // or StopService call.
            Preferences.Edit().PutBoolean("IsStopped", value).Commit();
        }
    }

    public static void Start(NotificationReceiverApplication application)
    {
        IsStopped = false;
        // From API level 26 a started service must use StartForegroundService and then call
        // StartForeground soon after, which OnStartCommand does through StartAsForeground.
        if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
        {
            Application.Context.StartForegroundService(GetIntent());
        }
        else
        {
            Application.Context.StartService(GetIntent());
        }
    }

    public static void Stop()
    {
        // Set before StopService so that a sticky restart scheduled by the system finds the flag
        // and returns early.
        IsStopped = true;
        Application.Context.StopService(GetIntent());
    }

    public override void OnCreate()
    {
        base.OnCreate();

        _application = (NotificationReceiverApplication)Application;

        var serviceLocator = ServiceLocator.Instance;

        // Each holder from the locator is disposed at the end of the using chain, while its
        // Instance stays in a field for the service's lifetime.
        using (var logging = serviceLocator.GetService<ILogging>())

        using (var uiThread = serviceLocator.GetService<IUIThread>())

        using (var settings = serviceLocator.GetService<ISettings>())

        using (var service = serviceLocator.GetService<IBackgroundService>())

        using (var notificationListViewModel = serviceLocator.GetService<NotificationListViewModel>())
        {
            _logContext = logging.Instance;
            _uiThread = uiThread.Instance;
            _settings = settings.Instance;
            _service = service.Instance;
            _notificationListViewModel = notificationListViewModel.Instance;

            _logContext.Event("BackgroundService Creating");
        }

        // Every subscription here has a matching removal in OnDestroy; adding an event to one list
        // but not the other leaves a handler attached to the backend.
        _service.NotificationReceived += OnNotificationReceived;
        _service.NotificationDismissed += OnNotificationDismissed;
        _service.NotificationUpdated += OnNotificationUpdated;
        _service.NotificationListUpdated += OnNotificationListUpdated;
        _service.CallStatusChanged += OnCallStatusChanged;
        _service.SystemNotificationAcquired += OnSystemNotificationAcquired;
        _service.SystemNotificationExpired += OnSystemNotificationExpired;

        _logContext.Event("BackgroundService Created");
    }

    public override IBinder OnBind(Android.Content.Intent intent)
    {
        return null;
    }

    public override StartCommandResult OnStartCommand(Android.Content.Intent intent, StartCommandFlags flags, int startId)
    {
        // A stopped service returns without starting the backend or posting the foreground
        // notification.
        if (IsStopped)
        {
            _logContext?.Event("Service is not started because it was stopped forced, to start service please use method Start");
            return StartCommandResult.Sticky;
        }
        // Runs on every start command, including repeated Start calls; the StartAsync task is not
        // awaited.
        _application.ServiceConnected(this);
        _service.StartAsync();

        // A null intent marks a restart of the sticky service by the system, and zero flags mark a
        // first delivery that is neither a redelivery nor a retry; only these cases post the
        // foreground notification, titled with the app label.
        if (intent == null || flags == 0)
        {
            string name = ApplicationInfo.LoadLabel(ApplicationContext.PackageManager);

            ServiceExtensions.StartAsForeground(this, typeof(MainActivity), Resource.Drawable.ic_notification, name, "", "ServiceNotifications");

            _logContext.Event($"{nameof(BackgroundService)} Started");
        }

        return StartCommandResult.Sticky;
    }

    public override void OnDestroy()
    {
        _application?.ServiceDisconnected();

        base.OnDestroy();

        _wifiDisconnectionTimer?.Dispose();
        _wifiDisconnectionTimer = null;

        _service.NotificationReceived -= OnNotificationReceived;
        _service.NotificationDismissed -= OnNotificationDismissed;
        _service.NotificationUpdated -= OnNotificationUpdated;
        _service.NotificationListUpdated -= OnNotificationListUpdated;
        _service.CallStatusChanged -= OnCallStatusChanged;
        _service.SystemNotificationAcquired -= OnSystemNotificationAcquired;
        _service.SystemNotificationExpired -= OnSystemNotificationExpired;

        // The stop task goes to Touch instead of being awaited, so OnDestroy returns before the
        // backend has finished stopping.
        _service.StopAsync().Touch();

        _logContext.Diagnostic("BackgroundService destroyed");
    }

    public async Task<INotification> GetNotification(Guid id)
    {
        _logContext.Diagnostic($"BackgroundService GetNotification: '{id}'");

        return await _service.GetNotificationAsync(id);
    }

    public async Task ReplyNotificationAsync(Guid id, string message)
    {
        _logContext.Diagnostic($"BackgroundService ReplyNotificationAsync: {id} => '{message}'");

        await _service.ReplyNotificationAsync(id, message);

        // Resyncing after the reply lets the list show the reply's effect.
        await _notificationListViewModel.SyncAsync();
    }

    /// <summary>
    /// Exceptions from the lookup, the activity launch or scheduling are logged as warnings and not
    /// rethrown, because every caller discards the returned task.
    /// </summary>
    async Task ShowNotificationAlert(Guid id)
    {
        _logContext.Diagnostic($"BackgroundService ShowNotificationAlert: {id}");

        try
        {
            var notification = await GetNotification(id);

            // Makes sure the main activity is running before the alert is queued on the UI thread.
            await DummyNotificationActivity.StartMainActivityIfNotYet(_application);

            _uiThread.Run(() =>
            {
                _application.ShowNotificationAlert(notification, true, true);
            });
        }
        catch (Exception exception)
        {
            _logContext.Warning("BackgroundService ShowNotificationAlert:" + exception.GetDescriptiveMessage());
        }
    }

    static Android.Content.Intent GetIntent()
    {
        return new Android.Content.Intent(Application.Context, typeof(BackgroundService));
    }

    void OnNotificationReceived(INotification notification)
    {
        _logContext.Diagnostic($"BackgroundService OnNotificationReceived: {notification.Id}");

        // ContinueWith runs the alert once the sync ends, whether the sync succeeded or faulted.
        _notificationListViewModel.SyncAsync().ContinueWith(t => ShowNotificationAlert(notification.Id).Touch());
    }

    void OnSystemNotificationExpired(Guid notificationId)
    {
        // Only the id is available here, so a new notification with just Id set is passed on.
        _application.NotificationDismissed(new Portable.Data.Notification { Id = notificationId });
    }

    void OnSystemNotificationAcquired(Guid notificationId)
    {
        ShowNotificationAlert(notificationId).Touch();
    }

    void OnCallStatusChanged(ICallInfo callInfo)
    {
        _logContext.Diagnostic($"BackgroundService OnCallStatusChanged: {callInfo.State}");

        // Idle restores full volume (1.0), Offhook applies the configured in-call level, and any
        // other state leaves the volume unchanged.
        if (callInfo.State == CallState.Idle)
        {
            _application.SetVolumeLevel(1.0f);
        }

        if (callInfo.State == CallState.Offhook)
        {
            _application.SetVolumeLevel((float)_settings.VolumeLevelInActiveCall);
        }
    }

    void OnNotificationUpdated(INotification notification)
    {
        _logContext.Event($"BackgroundService OnNotificationUpdated: '{notification.Id}'");

        ShowNotificationAlert(notification.Id).Touch();
    }

    void OnNotificationListUpdated()
    {
        _application.NotificationListUpdated();
    }

    void OnNotificationDismissed(INotification notification)
    {
        _logContext.Diagnostic($"BackgroundService OnNotificationDismissed: {notification.Id}");

        _application.NotificationDismissed(notification);

        // Only completed notifications trigger a resync followed by a list refresh; any other
        // notification is only forwarded as dismissed.
        if (notification.IsCompleted)
        {
            _notificationListViewModel.SyncAsync().ContinueWith(t => _application.NotificationListUpdated());
        }
    }
}

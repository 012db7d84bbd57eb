/*
 * Android application base class that installs crash handlers, registers itself for activity
 * lifecycle callbacks, resolves logging, permission, threading, lifetime and app-control services
 * from the service locator, creates notification channels and then launches the app.
 * SetupApplication is called before the services are resolved. A launch asks for permissions,
 * checks authorization through the subclass, and then either starts the service and opens the main
 * activity or opens the sign-in activity. Only one launch runs at a time, and the pause handler
 * stays detached while it runs. Lifecycle callbacks track the resumed activity and count started
 * activities, so the lifetime object learns when the app becomes active or inactive.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using AndroidX.AppCompat.App;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Device;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Droid.Activities;
using MiroNor.Common.Droid.Application.Threading;
using MiroNor.Common.Droid.Dialogs;
using MiroNor.Common.Droid.Extensions;
using MiroNor.Common.Droid.Resources;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Overlays;
using Environment = System.Environment;

namespace MiroNor.Common.Droid.Application
{
  public abstract class BaseApplication : global::Android.App.Application, global::Android.App.Application.IActivityLifecycleCallbacks
  {
    #region Notification channels
    public const string SystemNotificationsChannelId = "SystemNotifications";
    public const string LocalNotificationsChannelId = "LocalNotifications";
    public const string ServiceNotificationsChannelId = "ServiceNotifications";

    public const int AppStatusNotificationId = 1234;
    #endregion

    /// <summary>
    /// Completion source of the launch in progress, or null when none is running; TryLaunch uses it
    /// to join a running launch instead of starting a second one.
    /// </summary>
    private TaskCompletionSource<bool> _launchTask;

    private IPermissionManager _permissionManager;

    /// <summary>
    /// Number of activities started but not yet stopped; its moves from 0 to 1 and from 1 to 0 mark
    /// app activation and deactivation.
    /// </summary>
    private int _activeActivities;

    /// <summary>
    /// May stay null, so every use goes through the null-conditional operator.
    /// </summary>
    [CanBeNull]
    protected ICanTriggerAppLifetime AppLifetime;

    protected IAppControl AppControl;

    public event Action<global::Android.App.Activity> CurrentActivityChanged;

    public IServiceLocator ServiceLocator { get; private set; }

    public global::Android.App.Activity CurrentActivity { get; private set; }

    protected ILogging LogContext { get; set; }

    protected IBackgroundThread BackgroundThread { get; set; }

    protected IUIThread UIThread { get; set; }

    public abstract int NotificationSmallIcon { get; }

    public abstract Type MainActivity { get; }

    protected abstract Type SignInActivity { get; }

    protected BaseApplication([NotNull] IntPtr handle, [NotNull] JniHandleOwnership ownerShip) : base(handle, ownerShip) { }

    public override async void OnCreate()
    {
      base.OnCreate();

      AndroidX.AppCompat.App.AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

      // Hooked before the services are resolved, which is why OnUnhandledExceptionRaiser reaches
      // LogContext through ?. as it can still be null.
      AndroidEnvironment.UnhandledExceptionRaiser += OnUnhandledExceptionRaiser;
      AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

      RegisterActivityLifecycleCallbacks(this);

      SetupApplication(this);

      ServiceLocator = Common.Device.ServiceLocator.Instance;

      // Each service comes in a disposable holder; only the Instance references are kept in
      // fields, and the holders are disposed when the block ends.
      using (var logging = ServiceLocator.GetService<ILogging>())
      using (var permissionManager = ServiceLocator.GetService<IPermissionManager>())
      using (var backgroundThread = ServiceLocator.GetService<IBackgroundThread>())
      using (var uiThread = ServiceLocator.GetService<IUIThread>())
      using (var lifetime = ServiceLocator.GetService<ICanTriggerAppLifetime>())
      using (var appControl = ServiceLocator.GetService<IAppControl>())
      {
        LogContext = logging.Instance;
        _permissionManager = permissionManager.Instance;
        BackgroundThread = backgroundThread.Instance;
        UIThread = uiThread.Instance;
        AppControl = appControl.Instance;
        AppLifetime = lifetime.Instance;
      }

      CreateSystemNotificationsChannelIfNeed();

      OnBeforeStartupApplication();

      LogContext.Event("Application created");
      
      // OnCreate is async void, so control returns to Android at this await while the launch
      // continues.
      await TryLaunch();
    }

    protected abstract void SetupApplication([NotNull] Context context);

    protected virtual async Task OnStartup([NotNull] IServiceLocator serviceLocator, CancellationToken token) => await serviceLocator.StartupPortable(token);

    protected abstract void OnBeforeStartupApplication();

    public override void OnTerminate()
    {
      base.OnTerminate();

      UnregisterActivityLifecycleCallbacks(this);
    }

    /// <summary>
    /// Starts the launch, or returns the task of the launch already running; the returned task
    /// completes with true even when the launch faults, after the error is logged.
    /// </summary>
    public Task TryLaunch()
    {
      // The pause handler is detached while a launch runs and re-attached in the continuation, so
      // a pause during launch does not open AppPausedActivity.
      AppControl.OnPause -= ShowAppPausedActivity;

      var tcs = TcsEx<bool>.Asynchronous;

      // Only the first caller stores its source; a concurrent caller gets the stored one back and
      // shares its task, so two launches never overlap.
      TaskCompletionSource<bool> sourceExist = Interlocked.CompareExchange(ref _launchTask, 
                                                                           tcs, 
                                                                           null);

      if (sourceExist is not null)
      {
        return sourceExist.Task;
      }

      // LaunchPrivate runs on the thread pool; the continuation runs whether it succeeds or
      // faults.
      Task.Run(LaunchPrivate)
          .ContinueWith(launch =>
                        {
                          if (launch.IsFaulted)
                          {
                            LogContext.Error(launch.Exception.GetBaseException());
                          }

                          // The field is cleared before the source completes, so code awaiting the
                          // result can start a new launch at once.
                          Interlocked.Exchange(ref _launchTask, null);

                          _ = tcs.TrySetResult(true);

                          AppControl.OnPause += ShowAppPausedActivity;
                        });

      return tcs.Task;

      async Task LaunchPrivate()
      {
        await GrantPermissions(CancellationToken.None);

        var isAuthenticated = await HasValidAuthorizationInfo();

        if (isAuthenticated)
        {
          LogContext.Diagnostic("StartupActivity authenticated");
          await StartService();
          (CurrentActivity ?? (Context)this).ClearBackStackAndNavigateTo(MainActivity);
          // AppIsStarted is deferred until the launch task is completed by the continuation above,
          // not called at this point.
          tcs.Task.ContinueWith(_ => AppLifetime?.AppIsStarted()).Touch();
        }
        else
        {
          LogContext.Diagnostic("StartupActivity not authenticated");
          (CurrentActivity ?? (Context)this).ClearBackStackAndNavigateTo(SignInActivity);
        }
      }
    }

    protected abstract Task<bool> HasValidAuthorizationInfo();

    protected abstract Task StartService();

    /// <summary>
    /// Posts the navigation to the UI thread and returns a completed task at once; it does nothing
    /// when AppPausedActivity is already current, so it never stacks on itself.
    /// </summary>
    private Task ShowAppPausedActivity()
    {
      UIThread.Run(() =>
      {
        var context = CurrentActivity ?? (Context)this;
        if (context is AppPausedActivity)
        {
          return;
        }
        var intent = new Intent(context, typeof(AppPausedActivity));
        context.StartActivity(intent);
      });

      return Task.CompletedTask;
    }

    protected virtual async Task GrantPermissions(CancellationToken token)
    {
      LogContext.Diagnostic("Permission Manager started request for grant all important permissions");
      await _permissionManager.GrantAll(CancellationToken.None);
    }

    /// <summary>
    /// Writes the whole exception chain to the Android log under the package name, then passes the
    /// exception to LogContext when it is set.
    /// </summary>
    protected virtual void OnUnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
    {
      // An AggregateException contributes only its inner exceptions, each rendered recursively;
      // any other exception gives its message and stack trace followed by its inner exception's
      // text, so A wrapping B prints A's two lines and then B's.
      string GetErrorMessage(Exception ex)
      {
        var sb = new StringBuilder();

        var aggregateException = ex as AggregateException;
        if (aggregateException is not null)
        {
          foreach (var innerException in aggregateException.InnerExceptions)
          {
            sb.AppendLine(GetErrorMessage(innerException));
          }

          return sb.ToString();
        }

        sb.AppendLine("Message: " + ex.Message);
        sb.AppendLine("StackTrace: " + ex.StackTrace);

        if (ex.InnerException is not null)
        {
          sb.AppendLine(GetErrorMessage(ex.InnerException));
        }

        return sb.ToString();
      }

      Android.Util.Log.Error(PackageName, GetErrorMessage(e.Exception));

      LogContext?.Error(e.Exception);
    }

    protected virtual void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
    }

    #region IActivityLifecycleCallbacks implementation

    /// <summary>
    /// Repeated resumes of the same activity are ignored, so CurrentActivityChanged fires only when
    /// the current activity actually changes.
    /// </summary>
    public void OnActivityResumed(global::Android.App.Activity activity)
    {
      if (CurrentActivity == activity)
      {
        return;
      }

      CurrentActivity = activity;
      CurrentActivityChanged?.Invoke(activity);
    }

    public void OnActivityCreated(global::Android.App.Activity activity, global::Android.OS.Bundle savedInstanceState) { }

    /// <summary>
    /// Hands the destroyed activity to the current loading overlay when it is a BusyProgressDialog,
    /// so an overlay tied to that activity can be dismissed.
    /// </summary>
    public void OnActivityDestroyed(global::Android.App.Activity activity)
    {
      (LoadingOverlay.Current as BusyProgressDialog)?.DismissIfCurrentContext(activity);
    }

    public void OnActivityPaused(global::Android.App.Activity activity) { }

    public void OnActivitySaveInstanceState(global::Android.App.Activity activity, global::Android.OS.Bundle outState) { }

    public void OnActivityStarted(global::Android.App.Activity activity)
    {
      // Only the first started activity signals activation; moving from A to B starts B before A
      // stops, so the count goes 1, 2, 1 with no deactivation in between.
      if (Interlocked.Increment(ref _activeActivities) == 1)
      {
        AppLifetime?.AppIsActivated();
      }

      // While the app is paused, AppPausedActivity is shown again each time a drawer activity
      // starts.
      if (AppControl.IsPaused && activity is BaseDrawerActivity)
      {
        ShowAppPausedActivity();
      }
    }

    public void OnActivityStopped(global::Android.App.Activity activity)
    {
      // Zero means no activity is started any more.
      if (Interlocked.Decrement(ref _activeActivities) == 0)
      {
        AppLifetime?.AppIsDeactivated();
      }
    }
    #endregion

    private static void CreateSystemNotificationsChannelIfNeed()
    {
      // Notification channels exist only from Android 8.0 (API 26); on earlier versions nothing is
      // created.
      if ((global::Android.OS.Build.VERSION.SdkInt < global::Android.OS.BuildVersionCodes.O))
      {
        return;
      }

      var notificationManager = (global::Android.App.NotificationManager)global::Android.App.Application.Context.GetSystemService(Context.NotificationService);
      CreateNotificationChannelIfNotYet(notificationManager, SystemNotificationsChannelId, Strings.SystemNotificationsChannelName);
      CreateNotificationChannelIfNotYet(notificationManager, LocalNotificationsChannelId, Strings.LocalNotificationsChannelName, customizeChannel: channel =>
      {
        // We don't want use any sound for notification.
        channel.SetSound(null, null);
        return channel;
      });
      // Service notifications show no badge and make no vibration or sound.
      CreateNotificationChannelIfNotYet(notificationManager, ServiceNotificationsChannelId, Strings.ServiceNotificationsChannelName, customizeChannel: channel =>
      {
        channel.SetShowBadge(false);
        channel.EnableVibration(false);
        channel.SetSound(null, null);
        return channel;
      });
    }

    /// <summary>
    /// A channel whose id is already registered is left as it is, so a later change of name or
    /// customization does not reach a channel that already exists.
    /// </summary>
    private static void CreateNotificationChannelIfNotYet(global::Android.App.NotificationManager notificationManager, string channelId, string name, NotificationImportance importance = NotificationImportance.Default, Func<NotificationChannel, NotificationChannel> customizeChannel = null)
    {
      // Comparing with true treats a null channel list as no match.
      if (notificationManager.NotificationChannels?.Any(notificationChannel => string.Equals(notificationChannel.Id, channelId)) == true)
      {
        return;
      }

      var channel = new NotificationChannel(channelId, name, importance);

      if (customizeChannel is not null)
      {
        channel = customizeChannel(channel);
      }

      notificationManager.CreateNotificationChannel(channel);
    }
  }
}

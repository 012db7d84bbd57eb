/*
 * Registers the Android implementations of the shared service interfaces on a service container
 * builder. Most registrations are factories that get their dependencies from the locator through
 * GetService(...).Instance. For example, the call manager is built from the context and background
 * thread registered alongside it. SetupAndroid returns the builder for chaining and calls the
 * private RegisterSystemNotifications helper to register the notification services.
 */
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Device;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Droid.Application.Permissions;
using MiroNor.Common.Droid.Device;
using MiroNor.Common.Droid.Application.Threading;
using MiroNor.Common.Droid.Dialogs;
using MiroNor.Common.Droid.Localization;
using MiroNor.Common.Droid.Log;
using MiroNor.Common.Droid.Notifiers;
using MiroNor.Common.Droid.Resources;
using MiroNor.Common.Droid.Threading;
using MiroNor.Common.Droid.Timing;
using MiroNor.Common.Droid.Application.Policies;
using MiroNor.Common.Localization;
using MiroNor.Common.Log;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Net.WebSocket;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Timing;
using MiroNor.Common.Interfaces;
using MiroNor.Common.ViewModels;
using System.Collections.Generic;
using SystemClock = MiroNor.Common.Timing.SystemClock;

namespace MiroNor.Common.Droid
{
  public static class ServiceContainerBuilderExtensions
  {
    public static IServiceContainerBuilder SetupAndroid(this IServiceContainerBuilder builder, Context context)
    {
      // Registers the context itself so the factories below can fetch it through the locator.
      builder.RegisterService(context);
      builder.RegisterService<IUIThread>(_ => new UIThread());
      builder.RegisterService<IBackgroundThread>(_ => new Threading.BackgroundThread());
      #region Device Management
      // API 26 and later use the shared SystemClock. Older versions get an AndroidClock built on
      // the context.
      builder.RegisterService<IClock>(locator => Build.VERSION.SdkInt >= BuildVersionCodes.O ? new SystemClock() : (IClock) new AndroidClock(locator.GetService<Context>().Instance));
      // The auto-answer manager registered below receives the call manager resolved from this
      // registration.
      builder.RegisterService<ICallManager>(locator => new Device.CallManager(locator.GetService<Context>().Instance, locator.GetService<IBackgroundThread>().Instance));
      builder.RegisterService<IAutoAnswerCallManager>(locator => new AutoAnswerCallManager(locator.GetService<ICallManager>().Instance));
      builder.RegisterService<ICultureManager>(_ => new CultureManager());
      builder.RegisterService<IDeviceManager>(locator => new DeviceManager(locator.GetService<Context>().Instance));
      builder.RegisterService<IDnsDiscovery>(_ => new DnsDiscovery());
      builder.RegisterService<IWifiManager>(locator => new WifiManager(locator.GetService<Context>().Instance));
      builder.RegisterService<IVolumeManager>(locator =>
      {
        Context context = locator.GetService<Context>().Instance;
        IPermissionManager permissionManager = locator.GetService<IPermissionManager>().Instance;
        // Volume is controlled on the system stream.
        return new VolumeManager(context, permissionManager, Stream.System);
      });
      #endregion Device Management

      #region Web and WebSocket
      builder.RegisterService<IWebApiClient>(_ => new WebApiClient());
      builder.RegisterService<IWebSocket>(_ => new Net.WebSocket.WebSocket());
      #endregion Web and WebSocket

      #region Application Management
      builder.RegisterService<IAppVersion>(locator =>
      {
        Context context = locator.GetService<Context>().Instance;
        // Flags of 0 request the package info with no extra data. Only its version name is used.
        PackageInfo packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
        return new AppVersion(packageInfo.VersionName);
      });
      builder.RegisterService<ILogging>(locator =>
      {
        Context context = locator.GetService<Context>().Instance;
        IClock clock = locator.GetService<IClock>().Instance;
        // The delegate tells Logging whether the current thread is the main thread by comparing
        // its looper with the main looper.
        return new Logging(GetLogService(context), clock, () => Looper.MyLooper() == Looper.MainLooper);
      });
      builder.RegisterService<IPermissionManager>(locator => new PermissionManager(locator.GetService<Context>().Instance));
      builder.RegisterService<IPolicies>(locator =>
      {
        Context context = locator.GetService<Context>().Instance;
        ILogging logging = locator.GetService<ILogging>().Instance;
        return new Policies(context, logging);
      });
      #endregion Application Management

      #region System Management
      RegisterSystemNotifications(builder);
      builder.RegisterService<IDialogFeature>(locator =>
      {
        Context context = locator.GetService<Context>().Instance;
        IUIThread uiThread = locator.GetService<IUIThread>().Instance;
        ILogging logging = locator.GetService<ILogging>().Instance;
        return new DialogFeature(context, uiThread, logging);
      });
      #endregion System Management
      // Unlike the other factories, this one captures the context parameter passed to SetupAndroid
      // instead of resolving it from the locator.
      builder.RegisterService(_ => new ModuleAssets(context));
      return builder;
    }

    private static ILogService GetLogService(Context context)
    {
      // A composite that holds a single logcat service, created with the package name.
      return new CompositeLogService(new List<ILogService>
      {
        new LogcatService(context.PackageName)
      });
    }

    private static IServiceContainerBuilder RegisterSystemNotifications(this IServiceContainerBuilder builder)
    {
      builder.RegisterService<ISnackBarNotifier>(locator =>
        new SnackBarNotifier(locator.GetService<IUIThread>().Instance));

      builder.RegisterService<INotificationsChannel>(locator =>
        new NotificationsChannel(locator.GetService<ISnackBarNotifier>().Instance, locator.GetService<IClock>().Instance));

      builder.RegisterService<NotificationsListViewModel>(locator => new NotificationsListViewModel(
        locator.GetService<ILogging>().Instance,
        locator.GetService<INotificationsChannel>().Instance,
        locator.GetService<IUIThread>().Instance));

      // The notifier is built inline with a new AudioPlayer on the context and permission manager.
      // The clock is resolved twice, once for the notifier and once for the channel.
      builder.RegisterService<ISystemNotificationsChannel>(locator => new SystemNotificationsChannel(
        new SystemNotificationNotifier(locator.GetService<IUIThread>().Instance, locator.GetService<ILogging>().Instance, locator.GetService<IPnsReceiver>().Instance,
          new Device.AudioPlayer(locator.GetService<Context>().Instance, locator.GetService<IPermissionManager>().Instance),
          locator.GetService<IClock>().Instance),
        locator.GetService<IClock>().Instance));
      return builder;
    }
  }
}

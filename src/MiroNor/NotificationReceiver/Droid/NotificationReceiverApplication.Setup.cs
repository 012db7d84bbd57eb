/*
 * Part of the application class that hands the runtime setup of the portable app to the base
 * class, registers the Android implementations of permissions, SQLite, file storage and status
 * notifications in the service container, and points the snackbar notifier and the loading overlay
 * at the activity it is given.
 */
using Android.App;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Application.Status;
using MiroNor.Common.Configuration;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Droid.Data;
using MiroNor.Common.Droid.Dialogs;
using MiroNor.Common.Droid.Log;
using MiroNor.Common.Droid.Notifiers;
using MiroNor.Common.Log;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Overlays;
using MiroNor.Common.SQLite;
using MiroNor.NotificationReceiver.Portable;

namespace MiroNor.NotificationReceiver.Droid
{
	public partial class NotificationReceiverApplication
	{
		protected override IRuntimeSetup CreateRuntimeSetup()
		{
			return Portable.Application.Setup();
		}

		/// <summary>
		/// The base registrations run first; the factory registrations below look up their
		/// dependencies (the permission manager, the base settings) through the locator passed to
		/// each factory.
		/// </summary>
		protected override void RegisterPlatformServices(IServiceContainerBuilder builder)
		{
			base.RegisterPlatformServices(builder);

			builder.RegisterService<IPermissions>(locator => new Permissions(this, locator.GetService<IPermissionManager>().Instance));
			// The configuration module opens the app's SQLite connection (ISQLiteConnection) on this database.
			builder.RegisterService<ISQLiteProvider>(new SQLiteProvider(Portable.Application.DatabaseName));
			builder.RegisterService<IFileManager>(locator =>
				new ExternalStorageFileManager(this, locator.GetService<IPermissionManager>().Instance, Portable.Application.NotificationReceiverLogs));
			// The factory receives the current IBaseSettings instance, and
			// StatusNotificationFactory throws when that instance is null.
			builder.RegisterService<IAppStatusNotificationFactory>(locator => new StatusNotificationFactory(locator.GetService<IBaseSettings>().Instance));
		}

		/// <summary>
		/// Snackbars and the loading overlay show on the activity in front.
		/// </summary>
		private void OnCurrentActivityChanged(Activity activity)
		{
			// The notifier handle is disposed after use, and the cast together with ?. leaves any
			// other ISnackBarNotifier implementation untouched.
			using (var snackBarNotifier = ServiceLocator.GetService<ISnackBarNotifier>())
			{
				(snackBarNotifier.Instance as SnackBarNotifier)?.SetContext(activity);
			}

			(LoadingOverlay.Current as BusyProgressDialog)?.SetContext(activity);
		}
	}
}

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using MiroNor.Authorization.Droid.Guard;
using MiroNor.Authorization.Portable;
using MiroNor.Authorization.Portable.Guard;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Device;
using MiroNor.Common.Droid;
using MiroNor.Common.Droid.Dialogs;
using MiroNor.Common.Droid.Guard;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Overlays;
using PushNotification = MiroNor.Sense.PushNotification.Droid.Application;

namespace MiroNor.Authorization.Droid
{
	/// <summary>
	/// The application of a signed-in app: it starts the app's runtime set-up (its module set-ups, the Android UI
	/// set-up and the Android services) before the common start of <see cref="MiroNor.Common.Droid.Application.BaseApplication"/>
	/// reads the services; the launch (permissions, authorization, main or sign-in screen) waits for the modules.
	/// </summary>
	public abstract class BaseApplication : MiroNor.Common.Droid.Application.BaseApplication
	{
		private Task _runtimeStarted = Task.CompletedTask;
		private IRuntimeSetup _runtime;

		protected BaseApplication([NotNull] IntPtr handle, [NotNull] JniHandleOwnership ownerShip) : base(handle, ownerShip) { }

		/// <summary>
		/// Gets the runtime set-up of the app, e.g. NotificationReceiver.Portable.Application.Setup().
		/// </summary>
		[NotNull]
		protected abstract IRuntimeSetup CreateRuntimeSetup();

		public override void OnCreate()
		{
			var runtime = _runtime = CreateRuntimeSetup()
				.DependsOn(UI.Droid.Application.Setup)
				.WithPlatform(RegisterPlatformServices)
				.OnStartup(OnStartup);

			// The services are registered and ServiceLocator.Instance is set before Start first waits.
			_runtimeStarted = runtime.Start();
			// Start can fail before its first await. Rethrowing the original exception here stops
			// OnCreate from going on without services.
			if (_runtimeStarted.IsFaulted)
			{
				_runtimeStarted.GetAwaiter().GetResult();
			}

			// Must stay after Start, because it reads the locator that Start sets.
			using (var uiThread = MiroNor.Common.Device.ServiceLocator.Instance.GetService<IUIThread>())
			{
				LoadingOverlay.Current = new BusyProgressDialog(uiThread.Instance);
			}

			// Runs last, because the common start reads the services registered above.
			base.OnCreate();
		}

		/// <summary>
		/// The shutdown of the modules that <see cref="OnTerminate"/> started (completed while the app runs).
		/// </summary>
		public Task Terminated { get; private set; } = Task.CompletedTask;

		/// <summary>
		/// Shuts the modules down in reverse order (Android calls this only on emulated devices: the stand-in phone when it is switched off).
		/// </summary>
		public override void OnTerminate()
		{
			base.OnTerminate();

			// Null before OnCreate, and then Terminated stays completed. Callers await Terminated
			// to know when shutdown has finished.
			Terminated = _runtime?.Shutdown() ?? Task.CompletedTask;
		}

		/// <summary>
		/// Registers the Android services (they replace the modules' portable defaults) and those the modules require
		/// from the platform.
		/// </summary>
		protected virtual void RegisterPlatformServices([NotNull] IServiceContainerBuilder builder)
		{
			builder.SetupAndroid(this);

			builder.RegisterService<IPnsReceiver>(_ => PushNotification.Receiver);
			builder.RegisterService<IPnsRegistrar>(_ => PushNotification.Registrar);
			builder.RegisterService<ICanGuardFragment>(locator => new FragmentGuard(locator.GetService<IPinCodeGuard>().Instance));
			builder.RegisterService<ITermsAndConditionsDialog>(locator => new TermsAndConditionsDialog(locator.GetService<IDialogFeature>().Instance));
			// The launcher shortcuts of the modules (e.g. Pause and Resume), published while the app is started.
			builder.RegisterService<IShortcutManager>(locator => new MiroNor.Common.Droid.Device.ShortcutManager(
				locator.GetServicesOfType<IHasShortcuts>().Select(s => s.Instance).ToList(), locator.GetService<IAppLifetime>().Instance,
				this, locator.GetService<IUIThread>().Instance, locator.GetService<MiroNor.Common.Log.ILogging>().Instance));
		}

		/// <summary>
		/// The module start may still be running after OnCreate returns. Awaiting it also rethrows
		/// a start failure here.
		/// </summary>
		protected override async Task GrantPermissions(CancellationToken token)
		{
			// The permission requests are registered while the modules initialise.
			await _runtimeStarted;
			await base.GrantPermissions(token);
		}
	}
}

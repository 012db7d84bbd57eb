using System;
using System.Threading;
using Android.Content;

namespace MiroNor.Sense.PushNotification.Droid
{
	/// <summary>
	/// Push notifications on Android: the app's receiver of payloads and registrar of its push token.
	/// </summary>
	/// <remarks>
	/// Both belong to the running application (one per process): an application started after another in the same
	/// process (the stand-in phone switched off and on) gets its own, without the handlers of the one before.
	/// </remarks>
	public static class Application
	{
		private static Android.App.Application _started;
		private static Tuple<Context, PnsReceiver, PnsRegistrar> _current;

		/// <summary>
		/// Gets the receiver that dispatches the payloads to the handlers registered for their type.
		/// </summary>
		public static PnsReceiver Receiver => Current.Item2;

		/// <summary>
		/// Gets the registrar of the device's push token.
		/// </summary>
		public static PnsRegistrar Registrar => Current.Item3;

		private static Tuple<Context, PnsReceiver, PnsRegistrar> Current
		{
			get
			{
				var context = Android.App.Application.Context;
				var current = _current;
				// The context is compared by reference: a different application context means a
				// new application, which gets its own fresh receiver and registrar.
				if (current != null && current.Item1 == context)
				{
					return current;
				}

				var next = Tuple.Create(context, new PnsReceiver(), new PnsRegistrar());
				// If another thread replaced _current first, its tuple is returned and this one
				// dropped, so every caller shares one receiver and registrar per context.
				return Interlocked.CompareExchange(ref _current, next, current) == current ? next : _current;
			}
		}

		/// <summary>
		/// Starts receiving push messages: the broadcasts of <see cref="PnsReceiver.ActionReceive"/> are delivered to <see cref="Receiver"/>.
		/// </summary>
		public static void Start(Android.App.Application application)
		{
			// Starting the same application again registers nothing more; a different application
			// instance registers its own broadcast receiver.
			if (Interlocked.Exchange(ref _started, application) == application)
			{
				return;
			}

			// Only senders holding PermissionSend can deliver these broadcasts.
			application.RegisterReceiver(new PnsReceiver.MessageReceiver(Receiver), new IntentFilter(PnsReceiver.ActionReceive), PnsReceiver.PermissionSend, null);
		}
	}
}

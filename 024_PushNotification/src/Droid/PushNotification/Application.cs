using System.Threading;
using Android.Content;

namespace MiroNor.Sense.PushNotification.Droid
{
	/// <summary>
	/// Push notifications on Android: the app's receiver of payloads and registrar of its push token.
	/// </summary>
	public static class Application
	{
		private static int _started;

		/// <summary>
		/// Gets the receiver that dispatches the payloads to the handlers registered for their type.
		/// </summary>
		public static PnsReceiver Receiver { get; } = new PnsReceiver();

		/// <summary>
		/// Gets the registrar of the device's push token.
		/// </summary>
		public static PnsRegistrar Registrar { get; } = new PnsRegistrar();

		/// <summary>
		/// Starts receiving push messages: the broadcasts of <see cref="PnsReceiver.ActionReceive"/> are delivered to <see cref="Receiver"/>.
		/// </summary>
		public static void Start(Android.App.Application application)
		{
			if (Interlocked.Exchange(ref _started, 1) == 1)
			{
				return;
			}

			application.RegisterReceiver(new PnsReceiver.MessageReceiver(Receiver), new IntentFilter(PnsReceiver.ActionReceive));
		}
	}
}

using System;
using System.Threading.Tasks;
using Android.Content;
using MiroNor.Common.Device;

namespace MiroNor.Sense.PushNotification.Droid
{
	/// <summary>
	/// Registers the device for push messages: it gives the device its push token (kept until unregistered), which
	/// the device registration sends to the backend; messages for it arrive through <see cref="PnsReceiver"/>.
	/// </summary>
	public sealed class PnsRegistrar : IPnsRegistrar
	{
		private const string TokenKey = "Token";

		public event Action<string> TokenReceived;
		public event Action<Exception> RegisterFailed;

		/// <summary>
		/// Gets the current push token of the device, or null when it is not registered.
		/// </summary>
		public string Token => Preferences.GetString(TokenKey, null);

		/// <summary>
		/// Read on every access from a private preferences file named after this class, so the
		/// token survives restarts.
		/// </summary>
		private static ISharedPreferences Preferences => Android.App.Application.Context.GetSharedPreferences(typeof(PnsRegistrar).FullName, FileCreationMode.Private);

		public Task Register()
		{
			try
			{
				var token = Token;
				// An existing token is reused, so repeated Register calls report the same token.
				if (string.IsNullOrEmpty(token))
				{
					// A random GUID as 32 hex digits without hyphens; it is committed before
					// TokenReceived fires.
					token = Guid.NewGuid().ToString("N");
					Preferences.Edit().PutString(TokenKey, token).Commit();
				}

				TokenReceived?.Invoke(token);
			}
			catch (Exception e)
			{
				// Failures go to RegisterFailed; the returned task always completes successfully.
				RegisterFailed?.Invoke(e);
			}

			return Task.CompletedTask;
		}

		public Task Unregister()
		{
			// Afterwards Token is null and the next Register creates a new token.
			Preferences.Edit().Remove(TokenKey).Commit();

			return Task.CompletedTask;
		}
	}
}

using System;
using System.Collections.Generic;
using Android.Content;
using MiroNor.Common.PushNotification;
using Newtonsoft.Json.Linq;

namespace MiroNor.Sense.PushNotification.Droid
{
	/// <summary>
	/// Receives the push messages of the device and dispatches their payloads by type to the registered handlers.
	/// </summary>
	/// <remarks>
	/// A push message is a broadcast of <see cref="ActionReceive"/> whose extra <see cref="ExtraPayload"/> holds the
	/// payload as JSON: {"type": "...", "data": {...}, "notification": {"title": "...", "body": "...", "category": "...", "collapseKey": "..."}};
	/// data and notification are optional.
	/// </remarks>
	public sealed class PnsReceiver : PushNotification.PnsReceiver
	{
		public const string ActionReceive = "com.google.android.c2dm.intent.RECEIVE";
		public const string PermissionSend = "com.google.android.c2dm.permission.SEND";
		public const string ExtraPayload = "payload";
		private const string Tag = nameof(PnsReceiver);

		protected override void LogDiagnostic(string message)
		{
			Android.Util.Log.Debug(Tag, message);
		}

		/// <summary>
		/// Reads a payload from its JSON; null if it is not a payload.
		/// </summary>
		public static IPayload Parse(string json)
		{
			// Null or blank JSON gives null; malformed JSON throws here, and Receive catches and
			// logs it.
			var message = string.IsNullOrWhiteSpace(json) ? null : JObject.Parse(json);
			// Keys match case-insensitively, so "Type" also works; a missing or blank type means
			// the message is not a payload.
			var type = (string)message?.GetValue("type", StringComparison.OrdinalIgnoreCase);
			if (string.IsNullOrWhiteSpace(type))
			{
				return null;
			}

			// Missing or non-object data or notification becomes an empty dictionary, never null.
			var data = ToDictionary(message.GetValue("data", StringComparison.OrdinalIgnoreCase));
			var notification = ToDictionary(message.GetValue("notification", StringComparison.OrdinalIgnoreCase));

			// An empty notification counts as none, so {"type": "x", "notification": {}} yields a
			// plain Payload.
			return notification.Count == 0
				? new Payload { Type = type, Data = data }
				: new PayloadWithNotification { Type = type, Data = data, Notification = notification };
		}

		private static Dictionary<string, object> ToDictionary(JToken token)
		{
			return (token as JObject)?.ToObject<Dictionary<string, object>>() ?? new Dictionary<string, object>();
		}

		private void Receive(string json)
		{
			IPayload payload;
			// Parse errors are logged and dropped, so a bad message never reaches the handlers or
			// stops later ones.
			try
			{
				payload = Parse(json);
			}
			catch (Exception e)
			{
				LogDiagnostic($"[PnsReceiver] Got a push message that is not a payload: {e.Message}");
				return;
			}

			if (payload == null)
			{
				LogDiagnostic("[PnsReceiver] Got a push message without payload type");
				return;
			}

			OnReceive(payload);
		}

		/// <summary>
		/// Hands the push messages to the receiver.
		/// </summary>
		internal sealed class MessageReceiver : BroadcastReceiver
		{
			private readonly PnsReceiver _receiver;

			public MessageReceiver(PnsReceiver receiver)
			{
				_receiver = receiver;
			}

			public override void OnReceive(Context context, Intent intent)
			{
				// A broadcast without the payload extra passes null, which is logged as having no
				// payload type.
				_receiver.Receive(intent.GetStringExtra(ExtraPayload));
			}
		}
	}
}

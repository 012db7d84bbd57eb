using MiroNor.Common.Device;
using MiroNor.Common.PushNotification;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Sense.PushNotification
{
	public abstract class PnsReceiver : IPnsReceiver
	{
		/// <summary>
		/// Handlers are keyed by instance. The inner sets are plain HashSets and are not
		/// thread-safe.
		/// </summary>
		private readonly ConcurrentDictionary<IPnsHandler, HashSet<String>> _handlers = new ConcurrentDictionary<IPnsHandler, HashSet<String>>();

		protected PnsReceiver()
		{
		}

		protected abstract void LogDiagnostic(string message);

		public void Register(String type, IPnsHandler handler)
		{
			LogDiagnostic($"[PnsReceiver] Registering handler for pns type '{type}' (handler:{handler.GetType().Name})");
			if (!_handlers.ContainsKey(handler))
			{
				// Matching ignores case, so "Alert" and "alert" reach the same handler.
				var d = new HashSet<String>(StringComparer.OrdinalIgnoreCase) { type }; // per handler, associate 1 or more PNS types
				_handlers.TryAdd(handler, d);
			}
			else if (_handlers.TryGetValue(handler, out var c))
			{
				c.Add(type);
			}
		}

		public void Unregister(String type, IPnsHandler handler)
		{
			LogDiagnostic($"[PnsReceiver] DeRegistering handler for pns type '{type}' (handler:{handler.GetType().Name})");
			if (!_handlers.TryGetValue(handler, out var d))
			{
				return;
			}

			// Removing the last type leaves the handler with an empty set. It stays registered but
			// is never invoked.
			d.Remove(type);
		}

		/// <summary>This type of push may come via Pns or platform push, so it is abstract</summary>
		protected void OnReceive(IPayload payload)
		{
			bool handled = false;
			// Every handler whose set contains the type is called, so one payload can reach
			// several handlers.
			foreach (var handler in _handlers)
			{
				//check if this specific handler has registered an interest in this specific type of PNS request
				if (handler.Value.Contains(payload.Type))
				{
					try
					{
						LogDiagnostic($"[PnsReceiver] Invoking handler ({handler.Key.GetType().Name}) for PNS message '{payload.Type}'");
						// Only exceptions thrown before the returned task comes back are caught
						// here. The task is not awaited.
						handler.Key.OnReceive(payload); //if this fails, of if this PNS-type has no handler - drop it
						handled = true;
					}
					catch (Exception e)
					{
						//if we're dealing with an aggregate-exception, unwrap the first inner exception
						if (e is AggregateException ae)
						{
							e = ae.InnerExceptions.FirstOrDefault() ?? e;
						}
						LogDiagnostic($"[PnsReceiver] Handler ({handler.Key.GetType().Name}) for PNS message '{payload.Type}' threw an exception {e.Message}");
					}
				}
			}

			// This is reached when no handler matched or when every matching handler threw.
			if (!handled)
			{
				LogDiagnostic($"[PnsReceiver] Got PNS message with payload type '{payload.Type}' which has NOT been handled");
			}
		}
	}
}

using MiroNor.Common.Device;
using MiroNor.Common.PushNotification;
using System;
using System.Threading.Tasks;

namespace MiroNor.Sense.PushNotification
{
	/// <summary>With respect to PNS handling, the device is to reacts on what the backend does.
	///
	/// The device is to request the specific type of action/functionality ahead of time, if
	/// the backend then does perform such an action/functionality, the device (PNS) has
	/// prepared the code to deal with this.</summary>
	public sealed class PnsHandler : IPnsHandler
	{
		private readonly Action<IPayload> _onReceive;
		public PnsHandler(Action<IPayload> callback)
		{
			// Because the field is readonly, the callback can only be set here. A null callback
			// leaves it null, and OnReceive would then throw.
			_onReceive += callback;
		}

		/// <summary>The receiver has already checked if the Type matches with the handler, so no
		/// further checks are needed.</summary>
		public Task OnReceive(IPayload payload)
		{
			// The callback runs synchronously, so its exceptions reach the caller directly and
			// never go into the returned task.
			_onReceive(payload);
			return Task.CompletedTask;
		}
	}
}

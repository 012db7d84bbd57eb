/*
 * Holds optional WebSocket settings and resolves each one to a default when it is unset: enabled,
 * window size 1, acknowledgement timeout 30 seconds, grace period one minute and 10 failed
 * deliveries. Code that reads through IWebSocketConfig sees only these resolved values.
 */
using System;
using MiroNor.Common.Extensions;
using static MiroNor.Common.Reflection.ObjectBuilder;

namespace MiroNor.Common.Net.WebSocket
{
	public sealed class WebSocketConfig : IWebSocketConfig
	{
		public Maybe<bool> Enable { get; set; }

		public Maybe<int> MaxWindowSize { get; set; }

		public Maybe<TimeSpan> AckTimeout { get; set; }

		public Maybe<TimeSpan> ConnectionGracePeriod { get; set; }

		public Maybe<int> MaxFailDelivers { get; set; }

		[Ignore] public bool EnableValue => Enable.OrElse(true);

		[Ignore] public int MaxWindowSizeValue => MaxWindowSize.OrElse(1);

		[Ignore] public TimeSpan AckTimeoutValue => AckTimeout.OrElse(30.Seconds());

		[Ignore] public TimeSpan ConnectionGracePeriodValue => ConnectionGracePeriod.OrElse(1.Minutes());

		[Ignore] public int MaxFailDeliversValue => MaxFailDelivers.OrElse(10);
		/// <summary>
		/// Explicit implementations let the same names carry Maybe values on the class and plain
		/// values on the interface.
		/// </summary>
		[Ignore] bool IWebSocketConfig.Enable                    => EnableValue;
		[Ignore] int IWebSocketConfig.MaxWindowSize              => MaxWindowSizeValue;
		[Ignore] TimeSpan IWebSocketConfig.AckTimeout            => AckTimeoutValue;
		[Ignore] TimeSpan IWebSocketConfig.ConnectionGracePeriod => ConnectionGracePeriodValue;
		[Ignore] int IWebSocketConfig.MaxFailDelivers            => MaxFailDeliversValue;
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Log;
using Android.Util;

namespace MiroNor.Common.Droid.Log
{
	/// <inheritdoc cref="ILogService" />
	/// <summary>
	/// Represents a log service using Android's logcat.
	/// </summary>
	public sealed class LogcatService : ILogService
	{
		private readonly string _tag;

		/// <summary>
		/// Initializes a new instance of the <see cref="LogcatService"/> class.
		/// </summary>
		/// <param name="tag">The tag to be used by logging messages.</param>
		public LogcatService(string tag)
		{
			_tag = tag;
		}

		/// <inheritdoc cref="ILogService"/>
		/// <summary>
		/// Converts a <see cref="MessageType"/> instance to an Android <see cref="LogPriority"/> instance.
		/// </summary>
		/// <param name="messageType">The Common messafe type.</param>
		/// <returns>The Android log priority.</returns>
		/// <remarks>
		/// We cannot use standard enum conversion because values in <see cref="MessageType"/> does not match values from <see cref="LogPriority"/>.
		/// </remarks>
		private LogPriority GetLogPriority(MessageType messageType)
		{
			// Unknown message types fall back to Verbose, the lowest logcat priority.
			switch (messageType)
			{
				case MessageType.Diagnostic:
					return LogPriority.Debug;
				case MessageType.Event:
					return LogPriority.Info;
				case MessageType.Warning:
					return LogPriority.Warn;
				case MessageType.Error:
					return LogPriority.Error;
				default:
					return LogPriority.Verbose;
			}
		}

		/// <inheritdoc/>
		public void ContextRootRegister(Guid context, string appId, string module, string title, string host)
		{
		}

		/// <inheritdoc/>
		public void ContextRegister(Guid context, string appId, string module, string title, Guid parentContext)
		{
		}

		/// <inheritdoc/>
		public void ContextDeregister(Guid context)
		{
		}

		/// <inheritdoc/>
		public void ContextLink(Guid contextFrom, Guid contextTo)
		{
		}

		/// <inheritdoc/>
		public void Log(Guid context, IMessage message, IDictionary<string, object> parameters, DateTime timestamp)
		{
			// The timestamp is written in UTC round-trip ("o") format. Diagnostic messages log
			// their formatted text. Any other message logs only its id and the parameters as "key
			// = value" pairs joined by ", ", so parameters must not be null for them.
			var text =
				$"{timestamp.ToUniversalTime():o}: " +
				(message is DiagnosticMessage ? ((DiagnosticMessage) message).FormattedMessage : $"Message with id: {message.Id}, {string.Join(", ", parameters.Select(kvp => $"{kvp.Key} = {kvp.Value}"))}");

			Android.Util.Log.WriteLine(GetLogPriority(message.Type), _tag, text);
		}
	}
}

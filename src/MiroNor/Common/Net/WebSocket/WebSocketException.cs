/*
 * Carries an HTTP status code with a socket failure. StatusCode stays OK unless the status
 * constructor is used, and that constructor's message defaults to the status name, such as
 * "Forbidden".
 */
using System;
using System.Net;

namespace MiroNor.Common.Net.WebSocket
{
	public class WebSocketException : Exception
	{
		public HttpStatusCode StatusCode { get; } = HttpStatusCode.OK;

		public WebSocketException()
		{
		}

		public WebSocketException(HttpStatusCode statusCode, string message = null) : base(message ?? statusCode.ToString())
		{
			StatusCode = statusCode;
		}

		public WebSocketException(string message) : base(message)
		{
		}

		public WebSocketException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}

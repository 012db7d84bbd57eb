using System;
using System.Net.Http;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net.Http
{
	/// <summary>
	/// Context of a web-request
	/// </summary>
	public class WebApiRequestContext : IDisposable
	{
		/// <summary>
		/// Context of a web-request
		/// </summary>
		/// <param name="client">Web client to communicate with</param>
		/// <param name="request">Corresponding request information</param>
		public WebApiRequestContext([NotNull] HttpClient client, [NotNull] WebApiRequest request)
		{
			Client  = client;
			Request = request;
		}

		/// <summary>
		/// Web client to communicate with
		/// </summary>
		public HttpClient Client { get; private set; }
		/// <summary>
		/// Corresponding request information
		/// </summary>
		public WebApiRequest Request { get; private set; }

		/// <summary>
		/// Dispose the request-context
		/// </summary>
		public void Dispose()
		{
			// Disposing the context also disposes the HttpClient it was given, so the context owns
			// that client.
			Client.Dispose();

			// Both references are null afterwards, so a second Dispose call throws
			// NullReferenceException.
			Client  = null;
			Request = null;
		}
	}
}

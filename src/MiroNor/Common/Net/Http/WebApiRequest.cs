using System;
using System.Net.Http;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net.Http
{
	/// <summary>
	/// Information about a request
	/// </summary>
	public class WebApiRequest
	{
		/// <summary>
		/// Information about a request
		/// </summary>
		/// <param name="httpMethod">HTTP Method</param>
		/// <param name="requestUri">Request URI</param>
		/// <param name="content">Content</param>
		/// <param name="options">Request-options</param>
		public WebApiRequest(HttpMethod httpMethod, Uri requestUri, object content = null, RequestOptions options = null)
		{
			HttpMethod = httpMethod;
			RequestUri = requestUri;
			Content    = content;
			// A null options argument falls back to RequestOptions.Default, so Options is non-null
			// right after construction. The public setter can still assign null later.
			Options    = options ?? RequestOptions.Default;
		}
		/// <summary>
		/// HTTP Method to use
		/// </summary>
		public HttpMethod HttpMethod { get; set; }
		/// <summary>
		/// Request URI to communicate with
		/// </summary>
		public Uri RequestUri { get; set; }
		/// <summary>
		/// Content
		/// </summary>
		public object Content { get; set; }
		/// <summary>
		/// Request-options for this particular request
		/// </summary>
		public RequestOptions Options { get; set; }
	}
}

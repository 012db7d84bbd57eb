/*
 * Decorates the registered request-context factory so each context it creates reports
 * PrincipalIdentity.Current as the user. When Current is null, the user falls back to the
 * underlying context's user. All other members pass straight through to the underlying context.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Security.Principal;
using MiroNor.Common.Net.Http;

namespace MiroNor.Authorization.Common
{
	internal sealed class WrappedHttpRequestContextFactory
	{
		private readonly HttpRequestContext.RequestContextFactory _wrapped;

		public WrappedHttpRequestContextFactory(HttpRequestContext.RequestContextFactory wrapped)
		{
			_wrapped = wrapped;
		}

		public IHttpRequestContext GetRequestContext()
		{
			// Each call invokes the wrapped factory and wraps its result.
			return new WrappedRequestContext(_wrapped());
		}

		private class WrappedRequestContext : IHttpRequestContext
		{
			private readonly IHttpRequestContext _wrapped;

			public WrappedRequestContext(IHttpRequestContext wrapped)
			{
				_wrapped = wrapped;
			}

			public IIdentity User
			{
				get
				{
					// Resolved on every access rather than cached, so overrides set or disposed
					// after the context was created are reflected.
					IIdentity principal = PrincipalIdentity.Current;
					return principal ?? _wrapped.User;
				}
			}

			public IHttpConnectionInfo Connection => _wrapped.Connection;

			public UriTemplateMatch RequestUri => _wrapped.RequestUri;

			public NameValueCollection RequestHeaders => _wrapped.RequestHeaders;

			public NameValueCollection ResponseHeaders => _wrapped.ResponseHeaders;

			public HttpStatusCode ResponseStatusCode
			{
				get { return _wrapped.ResponseStatusCode; }
				set { _wrapped.ResponseStatusCode = value; }
			}

			public string ResponseReasonPhrase
			{
				get { return _wrapped.ResponseReasonPhrase; }
				set { _wrapped.ResponseReasonPhrase = value; }
			}
		}
	}
}

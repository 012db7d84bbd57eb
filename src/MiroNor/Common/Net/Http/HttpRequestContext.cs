/*
 * Resolves the HTTP request context for the current async flow. Current first asks
 * HttpRequestOverride for the innermost live override, and only when there is none calls the
 * swappable CurrentFactory, which by default yields an empty null-object context. Override and
 * EnsureCurrentThroughoutCallContext push a context onto a per-flow chain kept in an AsyncLocal
 * and return a disposable that pops it. Disposal may happen out of order, and later reads skip
 * entries already disposed. The other nested classes are context implementations: an adapter over
 * ASP.NET Core's HttpContext, the null object, and a plain holder built by Create.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Principal;
using Microsoft.AspNetCore.Http;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Net.Http
{
    public static class HttpRequestContext
    {
        /// <summary>
        /// With no override and the default factory, each read returns a new
        /// NullHttpRequestContext, so a status code set on one read is gone on the next.
        /// </summary>
        [NotNull]
        public static IHttpRequestContext Current => HttpRequestOverride.Get() ?? CurrentFactory();

        [NotNull]
        public static IDisposable Override(IHttpRequestContext value)
            => HttpRequestOverride.Set(value);

        /// <summary>
        /// Pins whatever Current yields now, including a factory result, so every later read in
        /// this async flow and the flows it starts sees that same instance until the handle is
        /// disposed.
        /// </summary>
        [NotNull]
        public static IDisposable EnsureCurrentThroughoutCallContext()
            => HttpRequestOverride.Set(Current);

        /// <summary>
        /// Arguments left null are handled by SimpleHttpRequestContext, which fills in an empty URI
        /// match and empty header collections but leaves user and connection null.
        /// </summary>
        public static IHttpRequestContext Create(
            [CanBeNull] IIdentity user                    = null,
            [CanBeNull] IHttpConnectionInfo connection    = null,
            [CanBeNull] UriTemplateMatch requestUri       = null,
            [CanBeNull] NameValueCollection requestHeaders  = null,
            [CanBeNull] NameValueCollection responseHeaders = null
        )
            => new SimpleHttpRequestContext(user, connection, requestUri, requestHeaders, responseHeaders);

        #region Context factory

        public delegate IHttpRequestContext RequestContextFactory();

        /// <summary>
        /// Consulted on every read of Current that finds no live override, so replacing it changes
        /// the fallback for all flows at once.
        /// </summary>
        [NotNull]
        public static RequestContextFactory CurrentFactory { get; set; } = DefaultRequestContextFactory;

        private static IHttpRequestContext DefaultRequestContextFactory()
            => new NullHttpRequestContext();

        #endregion

        #region nested types

        private static class HttpRequestOverride
        {
            /// <summary>
            /// The new wrapper remembers the wrapper that was current at the time of the call,
            /// which forms a chain. Because the value lives in an AsyncLocal, a Set done inside an
            /// awaited child method is not seen by the caller's flow after it returns.
            /// </summary>
            [NotNull]
            public static IDisposable Set([NotNull] IHttpRequestContext ctx)
            {
                var previous = CurrentValue.Value;
                var wrapper  = new ContextWrapper(ctx, previous);
                CurrentValue.Value = wrapper;
                return wrapper;
            }

            [CanBeNull]
            public static IHttpRequestContext Get()
            {
                var wrapper = CurrentValue.Value;
                // A disposed wrapper can still be the stored value when its Dispose ran in a flow
                // where it was not the current one. It is cleaned up here on the next read.
                if(wrapper?.IsDisposed == true)
                {
                    wrapper = wrapper.RestorePrevious();
                }
                return wrapper?.Wrapped;
            }

            private static readonly System.Threading.AsyncLocal<ContextWrapper> CurrentValue
                = new System.Threading.AsyncLocal<ContextWrapper>();

            private class ContextWrapper : MarshalByRefObject, IDisposable
            {
                public bool IsDisposed { get; private set; }

                public IHttpRequestContext Wrapped { get; }
                public ContextWrapper       Previous { get; }

                public ContextWrapper(IHttpRequestContext wrapped, ContextWrapper previous)
                {
                    Wrapped  = wrapped;
                    Previous = previous;
                }

                public void Dispose()
                {
                    IsDisposed = true;
                    RestorePrevious();
                }

                public ContextWrapper RestorePrevious()
                {
                    // Only the wrapper currently on top may move the value. Disposing a buried
                    // wrapper just sets its flag, and the walk below skips it later.
                    if(!ReferenceEquals(CurrentValue.Value, this))
                    {
                        return null;
                    }

                    var previous = Previous;
                    // Walks down the chain to the nearest undisposed wrapper. Example: push A,
                    // push B, dispose A (B is on top, so only A's flag changes), then dispose B.
                    // The walk from B meets A, finds it disposed and ends at null, so Current
                    // falls back to CurrentFactory.
                    for(; previous != null; previous = previous.Previous)
                    {
                        if(!previous.IsDisposed)
                        {
                            break;
                        }
                    }

                    CurrentValue.Value = previous;
                    return previous;
                }
            }
        }


        /// <summary>
        /// Adapter over ASP.NET Core's HttpContext. Most values are read from the live context on
        /// demand, while connection info and the request URI are built on first use and then
        /// cached.
        /// </summary>
        private class HttpContextRequestContext : IHttpRequestContext
        {
            public HttpContextRequestContext(HttpContext context)
            {
                _context         = context;
                _connectionInfo  = new System.Lazy<IHttpConnectionInfo>(CreateConnectionInfo);
            }

            private IHttpConnectionInfo CreateConnectionInfo()
            {
                var cinfo = new HttpConnectionInfo
                    {
                        ClientAddress = _context.Connection.RemoteIpAddress?.ToString() ?? "",
                        ClientPort    = _context.Connection.RemotePort,
                        ServerAddress = _context.Connection.LocalIpAddress?.ToString() ?? "",
                        ServerPort    = _context.Connection.LocalPort
                    };
                
                // Each forwarded header replaces only its own Original* value, and the first
                // header value is taken as it arrives. OriginalClientPort is never set here, so it
                // keeps falling back to RemotePort.
                var forwardedFor = _context.Request.Headers["X-Forwarded-For"];
                if(forwardedFor.Count > 0)
                {
                    cinfo.OriginalClientAddress = forwardedFor[0];
                }

                var forwardedHost = _context.Request.Headers["X-Forwarded-Host"];
                if(forwardedHost.Count > 0)
                {
                    cinfo.OriginalServerAddress = forwardedHost[0];
                }

                var portStr = _context.Request.Headers["X-Forwarded-Port"];
                // A missing or non-numeric X-Forwarded-Port leaves OriginalServerPort on its
                // fallback to LocalPort.
                if(portStr.Count > 0 && int.TryParse(portStr[0], out int port))
                {
                    cinfo.OriginalServerPort    = port;
                }

                return cinfo;
            }

            

            public IIdentity User => _context.User?.Identity;

            public IHttpConnectionInfo Connection => _connectionInfo.Value;

            public UriTemplateMatch RequestUri
            {
                get
                {
                    if(_requestUri != null)
                    {
                        return _requestUri;
                    }

                    var    req = _context.Request;
                    // Scheme, host, path base, path and query string are joined in that order into
                    // one absolute Uri. The result is cached in _requestUri, so later reads return
                    // the same match object.
                    var    uri = new Uri($"{req.Scheme}://{req.Host}{req.PathBase}{req.Path}{req.QueryString}");
                    _requestUri = new UriTemplateMatch { RequestUri = uri };
                    return _requestUri;
                }
            }

            public NameValueCollection RequestHeaders => throw new System.NotSupportedException("Imho: need to refactor usage of NameValueCollection!");

            public NameValueCollection ResponseHeaders => throw new System.NotSupportedException("Imho: need to refactor usage of NameValueCollection!");

            public System.Net.HttpStatusCode ResponseStatusCode
            {
                // The int is cast to HttpStatusCode without a range check, so codes the enum does
                // not name still round-trip.
                get => (System.Net.HttpStatusCode) _context.Response.StatusCode;
                set => _context.Response.StatusCode = (int) value;
            }

            public string ResponseReasonPhrase
            {
                // The reason phrase is carried in a custom response header. When that header is
                // absent, the getter yields an empty string, as StringValues does when it holds no
                // values.
                get => _context.Response.Headers["X-Nb-Reason"].ToString();
                set
                {
                    // Remove comes first because Add on the header dictionary throws when the key
                    // is already present.
                    _context.Response.Headers.Remove("X-Nb-Reason");
                    _context.Response.Headers.Add("X-Nb-Reason", value);
                }
            }
            

            private readonly HttpContext _context;
            private readonly System.Lazy<IHttpConnectionInfo> _connectionInfo;
            private UriTemplateMatch _requestUri;
        }

        /// <summary>
        /// Null-object context with no user and no connection (Connection is always null), an empty
        /// URI match, and headers that discard writes. Status code and reason phrase are plain
        /// settable properties.
        /// </summary>
        private sealed class NullHttpRequestContext : IHttpRequestContext
        {
            public static IHttpRequestContext Instance { get; } = new NullHttpRequestContext();

            public IIdentity User => null;
            
            public IHttpConnectionInfo Connection { get; }

            public System.Net.HttpStatusCode ResponseStatusCode { get; set; }

            public UriTemplateMatch RequestUri { get; } = new UriTemplateMatch();

            public NameValueCollection RequestHeaders { get; } = new NullNameValueCollection();
            public NameValueCollection ResponseHeaders { get; } = new NullNameValueCollection();

            public string ResponseReasonPhrase { get; set; } = string.Empty;
        }

        /// <summary>
        /// The overridden mutators do nothing, so writes through them leave the collection empty.
        /// </summary>
        private sealed class NullNameValueCollection : NameValueCollection
        {
            public override void Add(string name, string value) { }
            public override void Clear() { }
            public override void Remove(string name) { }
            public override void Set(string name, string value) { }
        }

        /// <summary>
        /// Plain holder used by Create. Its request data is fixed at construction, and only the
        /// response status code and reason phrase can be set.
        /// </summary>
        private sealed class SimpleHttpRequestContext : IHttpRequestContext
        {
            public SimpleHttpRequestContext(
                [CanBeNull] IIdentity user                 = null,
                [CanBeNull] IHttpConnectionInfo connection = null,
                [CanBeNull] UriTemplateMatch requestUri    = null,
                [CanBeNull] NameValueCollection requestHeaders  = null,
                [CanBeNull] NameValueCollection responseHeaders = null
            )
            {
                User            = user;
                Connection      = connection;
                // A missing URI or header collection becomes a fresh empty one, so readers need no
                // null checks; User and Connection may stay null.
                RequestUri      = requestUri ?? new UriTemplateMatch();
                RequestHeaders  = requestHeaders ?? new NameValueCollection();
                ResponseHeaders = responseHeaders ?? new NameValueCollection();
            }

            public IIdentity User { get; }
            public IHttpConnectionInfo Connection { get; }
            public UriTemplateMatch RequestUri { get; }
            public NameValueCollection RequestHeaders { get; }
            public NameValueCollection ResponseHeaders { get; }
            public System.Net.HttpStatusCode ResponseStatusCode { get; set; }
            public string ResponseReasonPhrase { get; set; }
        }

        #endregion
    }
}

// Stand-in for the product's servers (not in the repository): the HTTP host that serves contract implementations
// through 011's RequestDispatcher on localhost. The product's servers are added as services (AddService); tests host
// the same class in process.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Net.Http.Dispatcher;

namespace MiroNor.Servers
{
    /// <summary>
    /// Serves contract implementations over HTTP on 127.0.0.1: each request becomes an <see cref="HttpRequestMessage" />
    /// that the <see cref="RequestDispatcher" /> answers, with an <see cref="HttpRequestContext" /> of its own (request
    /// headers in, status code and response headers out).
    /// </summary>
    public sealed class ServerHost : IDisposable
    {
        public const int DefaultPort = 8731;

        private readonly RequestDispatcher _dispatcher;
        private readonly HttpMessageInvoker _invoker;
        private WebApplication _app;

        /// <param name="basePath">path under which every service is served (e.g. "miroNor")</param>
        public ServerHost(string basePath = "")
        {
            _dispatcher = new RequestDispatcher("http://localhost/" + (basePath ?? "").Trim('/'));
            Handler = new RequestContextHandler(_dispatcher);
            _invoker = new HttpMessageInvoker(Handler, false);
        }

        /// <summary>The dispatcher behind a request context: usable in process, e.g. <c>new WebApiClient(host.Handler)</c>.</summary>
        public HttpMessageHandler Handler { get; }

        /// <summary>Where the host listens once started, e.g. http://127.0.0.1:8731/ (ends with a slash).</summary>
        public Uri BaseAddress { get; private set; }

        /// <summary>Serves <paramref name="implementation" /> for the operations of <paramref name="contractType" /> under <paramref name="prefix" />.</summary>
        public ServerHost AddService(string prefix, Type contractType, object implementation)
        {
            _dispatcher.AddService(prefix, contractType, implementation);
            return this;
        }

        /// <summary>Runs <paramref name="processor" /> on each request before its operation is invoked (e.g. an access check).</summary>
        public ServerHost AddPreRequestHandler(IRequestProcessor processor)
        {
            _dispatcher.AddPreRequestHandler(processor);
            return this;
        }

        /// <summary>Opens <paramref name="scope" /> around the dispatch of each request (e.g. the ambient principal of its bearer token); null: none.</summary>
        public ServerHost AddRequestScope(Func<HttpRequestMessage, IDisposable> scope)
        {
            ((RequestContextHandler)Handler).Scopes.Add(scope);
            return this;
        }

        /// <summary>Starts listening on 127.0.0.1:<paramref name="port" /> (0: any free port; see <see cref="BaseAddress" />).</summary>
        public void Start(int port = DefaultPort)
        {
            if (_app != null) throw new InvalidOperationException("The host is already started.");
            _dispatcher.Prepare();

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, port));
            _app = builder.Build();
            _app.Run(ServeAsync);
            _app.StartAsync().GetAwaiter().GetResult();

            var address = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            BaseAddress = new Uri(address.TrimEnd('/') + "/");
        }

        public void Stop()
        {
            var app = Interlocked.Exchange(ref _app, null);
            if (app == null) return;
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        public void Dispose() => Stop();

        private async Task ServeAsync(HttpContext context)
        {
            var request = context.Request;
            var uri = new Uri($"{request.Scheme}://{request.Host}{request.PathBase}{request.Path}{request.QueryString}");
            using var message = new HttpRequestMessage(new HttpMethod(request.Method), uri);

            var body = new MemoryStream();
            await request.Body.CopyToAsync(body, context.RequestAborted);
            if (body.Length > 0 || request.ContentType != null)
            {
                body.Position = 0;
                message.Content = new StreamContent(body);
            }

            foreach (var header in request.Headers)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, (IEnumerable<string>)header.Value))
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, (IEnumerable<string>)header.Value);
            }

            message.Options.Set(RequestContextHandler.Connection, new HttpConnectionInfo
            {
                ClientAddress = context.Connection.RemoteIpAddress?.ToString() ?? "",
                ClientPort    = context.Connection.RemotePort,
                ServerAddress = context.Connection.LocalIpAddress?.ToString() ?? "",
                ServerPort    = context.Connection.LocalPort,
            });

            using var response = await _invoker.SendAsync(message, context.RequestAborted);
            context.Response.StatusCode = (int)response.StatusCode;
            foreach (var header in response.Headers.Where(h => h.Key != "Transfer-Encoding"))
                context.Response.Headers[header.Key] = header.Value.ToArray();

            if (response.Content == null) return;
            foreach (var header in response.Content.Headers)
                context.Response.Headers[header.Key] = header.Value.ToArray();
            await response.Content.CopyToAsync(context.Response.Body, context.RequestAborted);
        }

        /// <summary>Gives each request the ambient <see cref="HttpRequestContext" /> that services read and write.</summary>
        private sealed class RequestContextHandler : DelegatingHandler
        {
            public static readonly HttpRequestOptionsKey<IHttpConnectionInfo> Connection = new HttpRequestOptionsKey<IHttpConnectionInfo>("MiroNor.Servers.Connection");

            public RequestContextHandler(HttpMessageHandler inner) : base(inner)
            {
            }

            public List<Func<HttpRequestMessage, IDisposable>> Scopes { get; } = new List<Func<HttpRequestMessage, IDisposable>>();

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var requestHeaders = new NameValueCollection();
                foreach (var header in request.Headers.Concat(request.Content?.Headers ?? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>()))
                    foreach (var value in header.Value)
                        requestHeaders.Add(header.Key, value);

                request.Options.TryGetValue(Connection, out var connection);
                var context = HttpRequestContext.Create(
                    connection: connection,
                    requestUri: new UriTemplateMatch { RequestUri = request.RequestUri },
                    requestHeaders: requestHeaders,
                    responseHeaders: new NameValueCollection());

                using (HttpRequestContext.Override(context))
                {
                    var scopes = Scopes.Select(scope => scope(request)).ToList();
                    try
                    {
                        return await base.SendAsync(request, cancellationToken);
                    }
                    finally
                    {
                        scopes.ForEach(scope => scope?.Dispose());
                    }
                }
            }
        }
    }
}

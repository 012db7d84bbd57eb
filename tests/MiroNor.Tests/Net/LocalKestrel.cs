/*
 * Starts a minimal Kestrel web application on a loopback port picked by the OS, after the caller
 * has mapped its endpoints. Address reads back the address that was actually bound.
 */
using System;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace MiroNor.Tests.Net
{
    /// <summary>A Kestrel endpoint on a free loopback port for the peers that the stand-in servers do not offer.</summary>
    internal static class LocalKestrel
    {
        public static WebApplication Start(Action<WebApplication> map)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            // Port 0 makes Kestrel bind a free port; Address then reads that port from the server
            // addresses feature.
            builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, 0));
            var app = builder.Build();
            // Endpoints are mapped between Build and start; the 10-second Wait returns false
            // rather than throwing if start is slow.
            map(app);
            app.StartAsync().Wait(TimeSpan.FromSeconds(10));
            return app;
        }

        public static Uri Address(this WebApplication app)
            => new Uri(app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First());
    }
}

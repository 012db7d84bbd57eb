// Stand-in for the product's servers (not in the repository): the console program that runs them on localhost.
// Port: --port N, or the environment variable MIRONOR_SERVERS_PORT, or "port" in appsettings.json; default 8731.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Extensions.Configuration;

namespace MiroNor.Servers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var configuration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true)
                .AddEnvironmentVariables("MIRONOR_SERVERS_")
                .AddCommandLine(args)
                .Build();
            var port = configuration.GetValue("port", ServerHost.DefaultPort);

            using var host = new ServerHost();
            // The product's servers are added here as contract implementations: host.AddService(prefix, contract, impl).
            var deviceRegistration = DeviceRegistration.DeviceRegistrationServer.AddTo(host);
            MessageCentre.MessageCentreServer.AddTo(host, deviceRegistration);
            Configuration.ConfigurationServer.AddTo(host);
            Authorization.AuthorizationServer.AddTo(host, new Authorization.AuthorizationServerOptions
            {
                AccessTokenLifetime = configuration.GetValue("accessTokenLifetime", TimeSpan.FromHours(1)), // e.g. --accessTokenLifetime 00:02:00
            });
            host.Start(port);
            Console.WriteLine($"Servers listening on {host.BaseAddress} (Ctrl+C to stop)");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, signal => { signal.Cancel = true; stop.Set(); });
            stop.Wait();
            return 0;
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Android.App;
using MiroNor.Common.Overlays;
using MiroNor.Device;
using MiroNor.DeviceRegistration.API.Common;
using MiroNor.Servers;
using MiroNor.Servers.Authorization;
using MiroNor.Servers.Configuration;
using MiroNor.Servers.DeviceRegistration;
using MiroNor.Servers.MessageCentre;
using MiroNor.Tests.TestSupport;
using Newtonsoft.Json.Linq;

namespace MiroNor.Tests.App
{
    /// <summary>
    /// The app as the user runs it: the four stand-in servers in process on a free port (the app's socket port free as
    /// well) and the stand-in phone (stubs/Device) with a data folder of its own, booting 021's app against them.
    /// Dispose switches the phone off, stops the servers and deletes the data folder.
    /// </summary>
    internal sealed class AppRuntime : IDisposable
    {
        private AppRuntime(AuthorizationServerOptions authorization)
        {
            // This clears whatever an earlier runtime left in the service locator, before the
            // servers and the phone register anew.
            ServiceLocatorReset.Reset();
            Configuration = ConfigurationServer.AddTo(Host);
            // The app's socket port is picked free, so it cannot meet the servers' port or one
            // already in use.
            Configuration.Set("Notification.Receiver", "CommunicationPort", FreePort());
            AuthorizationServer.AddTo(Host, authorization ?? new AuthorizationServerOptions());
            Registrations = DeviceRegistrationServer.AddTo(Host);
            MessageCentre = MessageCentreServer.AddTo(Host, Registrations);
            // Port 0 lets the host pick a free port. The phone's settings read it from
            // BaseAddress, so the host must start first.
            Host.Start(0);
            Phone = new Phone(new PhoneSettings
            {
                ServerHost = "localhost",
                ServerPort = Host.BaseAddress.Port,
                DataFolder = Path.Combine(Path.GetTempPath(), "mironor-app-" + Guid.NewGuid().ToString("N")),
            });
        }

        public ServerHost Host { get; } = new ServerHost();
        public ConfigurationServer Configuration { get; }
        public DeviceRegistrationServer Registrations { get; }
        public MessageCentreService MessageCentre { get; }
        public Phone Phone { get; }

        /// <summary>The server's record of the phone's registration (null before it registered).</summary>
        public Registration Registration => Registrations.All().SingleOrDefault(r => r.UserName != null);

        /// <summary>Starts the servers; the phone is not switched on yet.</summary>
        public static AppRuntime Create(AuthorizationServerOptions authorization = null) => new AppRuntime(authorization);

        /// <summary>Starts the servers and switches the phone on: the sign-in screen shows.</summary>
        public static AppRuntime Boot(AuthorizationServerOptions authorization = null)
        {
            var app = new AppRuntime(authorization);
            app.Phone.Boot();
            app.Phone.WaitFor("== SignInActivity");
            return app;
        }

        /// <summary>Signs in as <paramref name="name"/> (user@cid) on the sign-in screen; returns the main screen.</summary>
        public string SignIn(string name = "alice@acme")
        {
            Phone.Do("signin " + name);
            return Phone.WaitFor("== MainActivity");
        }

        /// <summary>Sends a notification to the phone through the MessageCentre's admin route (as README's curl does); returns its id.</summary>
        public Guid Send(int priority, string subject, string body, string buttons, int seconds = 300)
        {
            // Send may only be called after SignIn has registered the phone.
            var registration = Registration ?? throw new InvalidOperationException("the phone is not registered");
            var json = new JObject { ["Priority"] = priority, ["TimeSpan"] = seconds, ["Subject"] = subject, ["Body"] = body, ["Buttons"] = buttons };
            using var http = new HttpClient();
            var response = http.PostAsync(new Uri(Host.BaseAddress, $"{MessageCentreServer.Prefix}/{registration.Id}"), new StringContent(json.ToString(), Encoding.UTF8, "application/json")).Result;
            response.EnsureSuccessStatusCode();
            // The response lists the created items; the first one's NotificationId is the id
            // returned.
            return (Guid)JObject.Parse(response.Content.ReadAsStringAsync().Result)["Items"][0]["NotificationId"];
        }

        public void Dispose()
        {
            // The phone is disposed inside try, so the servers stop and the folder goes even when
            // its disposal throws.
            try
            {
                Phone.Dispose();
            }
            finally
            {
                // LoadingOverlay.Current is static, so it is cleared for the next runtime in the
                // process.
                LoadingOverlay.Current = null;
                ServiceLocatorReset.Reset();
                Host.Dispose();
                // A folder that was never created throws DirectoryNotFoundException, an
                // IOException, which is ignored.
                try { Directory.Delete(Phone.Settings.DataFolder, true); } catch (IOException) { }
            }
        }

        private static int FreePort()
        {
            // Port 0 makes the OS choose a port; the port is released again so the app can bind
            // it.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}

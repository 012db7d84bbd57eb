// Stand-in for the phone (no Android device here): the console program. It boots the app on the phone, prints the
// screen, then reads one command a line (help lists them) and prints the screen after each, until "quit" or the end
// of the input. Settings: appsettings.json, then --server-host H --server-port N --data DIR (--fresh empties DIR).
using System;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace MiroNor.Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var fresh = Array.IndexOf(args, "--fresh") >= 0;
            args = Array.FindAll(args, a => a != "--fresh");
            var configuration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true)
                .AddCommandLine(args, new System.Collections.Generic.Dictionary<string, string>
                {
                    ["--server-host"] = "serverHost", ["--server-port"] = "serverPort", ["--data"] = "data",
                })
                .Build();
            var settings = new PhoneSettings();
            settings.ServerHost = configuration.GetValue("serverHost", settings.ServerHost);
            settings.ServerPort = configuration.GetValue("serverPort", settings.ServerPort);
            var data = configuration.GetValue<string>("data");
            if (!string.IsNullOrWhiteSpace(data)) settings.DataFolder = Path.GetFullPath(data);
            if (fresh && Directory.Exists(settings.DataFolder)) Directory.Delete(settings.DataFolder, true);

            Console.WriteLine($"Phone: servers at {settings.ServerAddress} (sign in as user@cid=>{settings.ServerAddress}), data in {settings.DataFolder}; type help for the commands.");
            var phone = new Phone(settings);
            Console.WriteLine(phone.Boot());
            while (!phone.IsOff)
            {
                Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null) break;
                if (Console.IsInputRedirected) Console.WriteLine(line);
                Console.WriteLine(phone.Do(line));
            }

            phone.Dispose();
            // The app's own threads (timers, the background service) end with the process, as on a phone switched off.
            Environment.Exit(0);
            return 0;
        }
    }
}

// Stand-in for the phone (no Android device here): where the phone finds the servers and keeps its data.
using System;
using System.IO;

namespace MiroNor.Device
{
    /// <summary>The phone's settings (appsettings.json, then the command line: --server-host, --server-port, --data).</summary>
    public sealed class PhoneSettings
    {
        /// <summary>The port the app's SettingsUriResolver tries on a bare host name (http://host:8731/miroNor/configuration/api).</summary>
        public const int ResolverPort = 8731;

        /// <summary>The host of the servers (the configuration server, which names the others relative to itself).</summary>
        public string ServerHost { get; set; } = "localhost";

        /// <summary>The port of the servers (stubs/Servers --port).</summary>
        public int ServerPort { get; set; } = ResolverPort;

        /// <summary>
        /// The phone's data folder: the app's shared preferences, files and SQLite database (its HOME) live there.
        /// </summary>
        public string DataFolder { get; set; } = Path.Combine(Path.GetTempPath(), "mironor-device");

        /// <summary>The app's assets (its sounds): 021's Droid/Assets, copied beside the program.</summary>
        public string AssetsFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");

        /// <summary>
        /// The host part of a sign-in name (user@cid=>host) that reaches the servers: the bare host on the resolver's
        /// port, else the address with its port.
        /// </summary>
        public string ServerAddress => ServerPort == ResolverPort ? ServerHost : $"http://{ServerHost}:{ServerPort}";
    }
}

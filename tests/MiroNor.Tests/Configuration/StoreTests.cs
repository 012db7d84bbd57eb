/*
 * Tests the stores under SettingsManager. The first test drives InMemoryDataStore through the
 * manager's preference calls, then stores a settings object directly under its type. The second
 * test writes settings and a preference through a SQLite-backed LocalDevice and disposes it. It
 * then opens the same file again to read them back and resets them, and opens it a third time to
 * see the defaults.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Configuration;
using MiroNor.Common.Device;
using MiroNor.Common.SQLite;
using MiroNor.Common.Test;
using Xunit;
using ISQLiteConnection = MiroNor.Common.SQLite.Async.ISQLiteConnection;
using ReceiverSettings = MiroNor.NotificationReceiver.Portable.Settings.Settings;
using SettingsConfiguration = MiroNor.Common.Configuration.Configuration;

namespace MiroNor.Tests.Configuration
{
    /// <summary>The stores behind the SettingsManager: key/value preferences and settings kept locally (007, SQLite).</summary>
    public class StoreTests
    {
        [Fact]
        public async Task InMemoryDataStoreKeepsPreferencesAndSettingsByType()
        {
            var data = new InMemoryDataStore();
            var manager = new SettingsManager(new InMemorySettingsStore(), new InMemorySettingsStore(), new InMemorySettingsStore(), data);

            // GetOrAdd keeps the first value, so the factory returning 2 is not used. AddOrUpdate
            // then finds 1 and applies the update, 1 + 4 = 5, ignoring the add value 0; after
            // DeleteAsync, GetOrDefault returns the given -1.
            Assert.Equal(1, manager.GetOrAdd("count", k => 1));
            Assert.Equal(1, manager.GetOrAdd("count", k => 2));
            Assert.Equal(5, manager.AddOrUpdate("count", 0, (k, v) => v + 4));
            await manager.DeleteAsync("count");
            Assert.Equal(-1, manager.GetOrDefault("count", -1));

            // Settings are kept under their type: the same instance comes back by
            // typeof(BaseSettings) and as the single entry of GetAll, until DeleteSettingsAsync
            // removes it.
            var settings = data.AddOrUpdate(new BaseSettings { Cid = "acme" }, s => s);
            Assert.Same(settings, data.GetOrDefault<BaseSettings>(typeof(BaseSettings)));
            Assert.Same(settings, Assert.Single(data.GetAll<IAppSettings>()));
            await data.DeleteSettingsAsync();
            Assert.Null(data.GetOrDefault<BaseSettings>(typeof(BaseSettings)));
        }

        [Fact]
        public async Task UpdatesReachTheLocalStoreAndAreKeptInSQLiteAcrossAReopen()
        {
            // A unique temporary file, so each run starts from an empty database; the finally
            // block deletes it.
            var path = Path.Combine(Path.GetTempPath(), $"mironor-k1-{Guid.NewGuid():N}.db3");
            try
            {
                // Disposing the device closes its connection before the same file is opened again.
                using (var device = new LocalDevice(path))
                {
                    await device.Manager.GetUpdateContext<ReceiverSettings>()
                        .Set(p => p.CommunicationPort, 9000)
                        .Set(p => p.PriorityLowVibrate, ActionPreference.Off)
                        .Persist();
                    device.Manager.AddOrUpdate(SettingsPreferenceKeys.LastNavigatedItem, 3, (k, v) => 3);
                }

                using (var restarted = new LocalDevice(path))
                {
                    // The reopened device loads from SQLite before its configuration is read.
                    await restarted.Manager.Load();

                    var settings = restarted.Configuration.Get<ReceiverSettings>().Value;
                    Assert.Equal((9000, ActionPreference.Off), (settings.CommunicationPort, settings.PriorityLowVibrate));
                    Assert.Equal(3, restarted.Manager.GetOrDefault<int>(SettingsPreferenceKeys.LastNavigatedItem));

                    // ResetSettingsAsync clears the kept settings, so the third open sees
                    // CommunicationPort at the int default 0.
                    await restarted.Manager.ResetSettingsAsync();
                }

                using (var reset = new LocalDevice(path))
                    Assert.Equal(0, reset.Configuration.Get<ReceiverSettings>().Value.CommunicationPort);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>The local half of 016's wiring: LocalSettingsStore (user class) on SQLiteDataStore, which also holds the preferences.</summary>
        private sealed class LocalDevice : IDisposable, ISQLiteProvider
        {
            private readonly string _path;
            private readonly ISQLiteConnection _connection;

            public LocalDevice(string path)
            {
                _path = path;
                // GetAsyncConnection is called on this ISQLiteProvider, whose GetDatabasePath
                // supplies the file, so _path has to be set first.
                _connection = this.GetAsyncConnection(new BackgroundThread());
                var data = new SQLiteDataStore(_connection, new TestClock());
                var local = new LocalSettingsStore(data);
                // Only a User provider is added, so settings here come only from what the local
                // store keeps.
                Configuration.AddProvider(() => local, SettingsConfiguration.Class.User);
                Manager = new SettingsManager(Configuration, Configuration, Configuration, data);
            }

            public SettingsConfiguration Configuration { get; } = new SettingsConfiguration();

            public SettingsManager Manager { get; }

            public string GetDatabasePath() => _path;

            /// <summary>
            /// Closes the connection, so the next LocalDevice on the path opens the file afresh.
            /// </summary>
            public void Dispose() => _connection.Dispose();
        }
    }
}

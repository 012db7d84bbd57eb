/*
 * Each test starts the app fully, then uses platform services from the locator, or builds one
 * against runtime.App, and checks their effects on logcat, files in app storage, the SQLite
 * database file, device policy state or the markdown style. What a test changes globally is put
 * back: the logs folder and MarkdownStyle.Default in finally blocks, the refused permission when
 * the runtime is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Application.Policies;
using MiroNor.Common.Configuration;
using MiroNor.Common.Droid.Log;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.SQLite;
using MiroNor.Tests.TestSupport;
using MiroNor.UI.Common.Markdown;
using Xunit;
using DroidPolicies = MiroNor.Common.Droid.Application.Policies.IPolicies;
using Manifest = Android.Manifest;

namespace MiroNor.Tests.Droid
{
    /// <summary>008's platform services: logcat, log files, SQLite, device policies; 026's set-up.</summary>
    [Collection(RuntimeCollection.Name)]
    public sealed class PlatformTests
    {
        /// <summary>
        /// Empty metadata passed to every policy call.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> NoMetadata = new Dictionary<string, string>();

        [Fact]
        public void LogsGoToLogcatAndLogFilesAreWrittenAndListed()
        {
            using var runtime = DroidRuntime.Start();
            runtime.Get<ILogging>().Warning("disk almost full");
            // The logcat tag is the package name that Boot sets, with W for a warning.
            Assert.Contains(AndroidRuntime.Logcat, l => l.Contains("W/mironor.tests.droid") && l.Contains("disk almost full"));

            // A folder unique to this run, deleted in the finally block.
            var folder = "Logs-" + Guid.NewGuid().ToString("N");
            var files = new ExternalStorageFileManager(runtime.App, runtime.Get<IPermissionManager>(), folder);
            try
            {
                Assert.True(files.TryCreate("log_1.log", out var writer));
                writer.WriteLine("started");
                writer.Dispose();
                Assert.True(files.TryCreate("notes.txt", out writer));
                writer.Dispose();

                // The pattern leaves out notes.txt, and names come back without the folder.
                Assert.True(files.TryGetFiles("log_*.log", out var logs)); // as 019's uploader lists them
                Assert.Equal(new[] { "log_1.log" }, logs);
                Assert.True(files.TryRead("log_1.log", out var content));
                // WriteLine appends Environment.NewLine; TryRead returns raw bytes, decoded here
                // as UTF-8.
                Assert.Equal("started" + Environment.NewLine, System.Text.Encoding.UTF8.GetString(content));

                // Without external storage write permission TryCreate answers false; the runtime
                // grants it again on dispose.
                runtime.SetPermission(Manifest.Permission.WriteExternalStorage, false);
                Assert.False(files.TryCreate("log_2.log", out _));
            }
            finally
            {
                // The folder lives under the app's external files directory.
                Directory.Delete(Path.Combine(runtime.App.GetExternalFilesDir(null).AbsolutePath, folder), true);
            }
        }

        [Fact]
        public void SettingsArePersistedInTheDatabaseOfTheSQLiteProvider()
        {
            using var runtime = DroidRuntime.Start();
            // The database file name holds a GUID per runtime, and the runtime deletes the file on
            // dispose.
            var path = runtime.Get<ISQLiteProvider>().GetDatabasePath();
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Path.GetDirectoryName(path));

            var settings = runtime.Get<ISettingsManager>();
            // The update function also returns 42, so the value is 42 whether or not the key
            // already exists.
            settings.AddOrUpdate("Droid.Test", 42, (key, old) => 42);
            // Persist writes through the SQLiteDataStore built in the runtime's set-up, so the key
            // text then appears in the file.
            settings.Persist().Wait(DroidRuntime.Wait);

            Assert.True(File.Exists(path));
            Assert.Contains("Droid.Test", File.ReadAllText(path));
        }

        [Fact]
        public void DeviceAdminIsSetAndResetThroughThePolicyManager()
        {
            using var runtime = DroidRuntime.Start();
            var manager = runtime.Get<IPolicyManager>();
            // All IPolicies services are registered so Set can find policies by name.
            manager.Register(runtime.Locator.GetServicesOfType<IPolicies>().Select(p => p.Instance)); // as 022 registers them
            var deviceAdmin = runtime.Get<DroidPolicies>().DeviceAdmin;

            // Naming DeviceAdmin sets it; a later Set with an empty list resets it.
            Assert.True(manager.Set(new[] { "DeviceAdmin", "ForbidHeadset" }, NoMetadata).Wait(DroidRuntime.Wait));
            Assert.True(deviceAdmin.IsSet(NoMetadata).Result);

            Assert.True(manager.Set(Array.Empty<string>(), NoMetadata).Wait(DroidRuntime.Wait));
            Assert.False(deviceAdmin.IsSet(NoMetadata).Result);
        }

        [Fact]
        public void DeviceAdminAnswersFalseWhenCancelledOrRefused()
        {
            using var runtime = DroidRuntime.Start();
            var deviceAdmin = runtime.Get<DroidPolicies>().DeviceAdmin;
            // A token cancelled before the call makes TrySet and TryReset answer false, while the
            // system screen still goes on and changes the state, which is polled after each call.
            var cancelled = new CancellationToken(true);

            Assert.False(deviceAdmin.TrySet(NoMetadata, cancelled).Result);
            Assert.True(DroidRuntime.Eventually(() => deviceAdmin.IsSet(NoMetadata).Result)); // the user went on in the system screen
            Assert.True(DroidRuntime.Eventually(() => AndroidRuntime.CurrentActivity is HomeActivity)); // and is back in the app
            Assert.False(deviceAdmin.TryReset(NoMetadata, cancelled).Result);
            Assert.True(DroidRuntime.Eventually(() => !deviceAdmin.IsSet(NoMetadata).Result));

            // With BindDeviceAdmin refused, TrySet answers false even without a cancelled token.
            runtime.SetPermission(Manifest.Permission.BindDeviceAdmin, false); // the user refuses
            Assert.False(deviceAdmin.TrySet(NoMetadata).Result);
        }

        [Fact]
        public void TheUiSetupSizesTheMarkdownStyleFromTheDefaultTextSize()
        {
            using var runtime = DroidRuntime.Start();
            // MarkdownStyle.Default is static, so it is saved here and restored in finally for
            // later tests.
            var saved = MarkdownStyle.Default;
            try
            {
                MiroNor.UI.Droid.Application.Setup.Initialize(runtime.Locator).Wait(DroidRuntime.Wait);
                Assert.Equal("16sp", (string)MarkdownStyle.Default.FontSize); // 16sp at any density
                // The set-up also sets the bold font name used for markdown.
                Assert.Equal("Main_Bold", MarkdownStyle.Default.BoldFont.Name);
            }
            finally
            {
                MarkdownStyle.Default = saved;
            }
        }
    }
}

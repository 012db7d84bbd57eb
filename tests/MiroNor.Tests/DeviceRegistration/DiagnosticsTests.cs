/*
 * Tests the diagnostics uploads against a DrRuntime. DataDiagnosticViewModel sends the DR settings
 * and new log files, a failed log upload leaves a notification whose resolution retries it, and a
 * DIAGNOSTIC_REQUEST push answered with Submit uploads both. Each test starts the sender first so
 * the device is registered, since the server's records are read by registration id. The class
 * joins RuntimeCollection because DrRuntime resets the process-wide service locator.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MiroNor.Authorization.Portable.ViewModels;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Diagnostic;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;
using MiroNor.DeviceRegistration.Portable.Resources;
using MiroNor.Sense.PushNotification;
using MiroNor.Tests.TestSupport;
using Xunit;

namespace MiroNor.Tests.DeviceRegistration
{
    /// <summary>Settings and log files uploaded to the device registration server.</summary>
    [Collection(RuntimeCollection.Name)]
    public class DiagnosticsTests
    {
        [Fact]
        public async Task The_diagnostics_screen_uploads_the_settings_and_the_log_files_not_uploaded_before()
        {
            using var rt = await DrRuntime.StartAsync();
            // Starting the sender completes the first registration, so Registration.Id exists.
            rt.StartSender();
            var id = rt.Registration.Id;
            rt.Files["log_20240101.log"] = Encoding.UTF8.GetBytes("first");
            rt.Files["log_20240102.log"] = Encoding.UTF8.GetBytes("second");
            // A file outside the log naming never reaches the server, as the key list below shows.
            rt.Files["notes.txt"] = new byte[1];
            var viewModel = ViewModel(rt);

            await viewModel.UploadSettingsAsync().WaitAsync(DrRuntime.Wait);
            // 2 is the MaximumRegistrationAttempts that DrRuntime sets, read back from the
            // uploaded DR section.
            Assert.Equal("2", rt.Server.With(id, e => e.Settings["DR"]["MaximumRegistrationAttempts"].ToString()));

            Assert.True(await viewModel.UploadLogsAsync().WaitAsync(DrRuntime.Wait));
            Assert.NotNull(viewModel.LogsUploadDetails);
            // Between uploads the first log changes and a third appears; the second upload sends
            // only the newer file, so the server keeps the first log's original text.
            rt.Files["log_20240101.log"] = Encoding.UTF8.GetBytes("changed");
            rt.Files["log_20240103.log"] = Encoding.UTF8.GetBytes("third");
            Assert.True(await viewModel.UploadLogsAsync().WaitAsync(DrRuntime.Wait));

            var logs = rt.Server.With(id, e => e.Logs.ToDictionary(l => l.Key, l => Encoding.UTF8.GetString(l.Value)));
            Assert.Equal(new[] { "log_20240101.log", "log_20240102.log", "log_20240103.log" }, logs.Keys);
            Assert.Equal("first", logs["log_20240101.log"]); // uploaded before the last one the server had
            Assert.Equal("third", logs["log_20240103.log"]);
        }

        [Fact]
        public async Task A_failed_log_upload_leaves_a_notification_that_retries_it()
        {
            using var rt = await DrRuntime.StartAsync();
            rt.StartSender();
            rt.Files["log_20240101.log"] = Encoding.UTF8.GetBytes("first");
            // DeadUri makes the upload fail: UploadLogsAsync returns false and a notification with
            // the SendingLogsFailed caption is left behind.
            rt.Settings.RegistrationUri = DrRuntime.DeadUri;

            Assert.False(await ViewModel(rt).UploadLogsAsync().WaitAsync(DrRuntime.Wait));
            var channel = rt.Get<INotificationsChannel>();
            var retry = channel.GetAll().Single(n => n.Description == Strings.Caption_SendingLogsFailed);

            // With the address restored, resolving that notification retries the upload, empties
            // the channel and leaves the one log on the server.
            rt.Settings.RegistrationUri = rt.RegistrationUri;
            Assert.True(await channel.TryResolve(retry).WaitAsync(DrRuntime.Wait));
            Assert.Empty(channel.GetAll());
            Assert.Equal(new[] { "log_20240101.log" }, rt.Server.With(rt.Registration.Id, e => e.Logs.Keys.ToArray()));
        }

        [Fact]
        public async Task A_diagnostic_request_push_answered_with_submit_uploads_settings_and_logs()
        {
            using var rt = await DrRuntime.StartAsync();
            rt.StartSender();
            rt.Files["log_20240101.log"] = Encoding.UTF8.GetBytes("first");

            // StatusBar is registered for localNotification pushes and shows this one with the
            // template its category names, the diagnostic request.
            rt.Pns.Receive(new PayloadWithNotification { Type = "localNotification", Notification = { ["category"] = "DIAGNOSTIC_REQUEST", ["title"] = "Send diagnostics?" } });
            var request = rt.StatusBar.Shown.OfType<IActionableNotification>().Single();
            request.Template.HandleResponse(request, ModuleAssets.DiagnosticRequestTemplateSubmitAction); // the user taps Submit

            var id = rt.Registration.Id;
            // The upload runs off the test thread, so the test polls until both settings and log
            // have arrived.
            DrRuntime.Eventually(() => rt.Server.With(id, e => e.Logs.Count == 1 && e.Settings.ContainsKey("DR")), "settings and logs were uploaded");
        }

        /// <summary>
        /// Builds the view model from the runtime's registered services, as the app would resolve
        /// them.
        /// </summary>
        private static DataDiagnosticViewModel ViewModel(DrRuntime rt) =>
            new DataDiagnosticViewModel(rt.Get<ISettingsUploader>(), rt.Get<ILogsUploader>(), rt.Get<INotificationsChannel>(),
                rt.Get<IBackgroundThread>(), rt.Get<IAppVersion>());
    }
}

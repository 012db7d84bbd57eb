/*
 * Starts the full portable runtime and checks what the runner does: it registers and initialises
 * the app and both modules, fails on a missing required service but only logs a missing demanded
 * one, and raises the lifetime events in order up to the shutdown. The runner publishes a
 * process-wide locator, so these tests run one at a time in the Runtime collection.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Policies;
using MiroNor.Common.Device;
using MiroNor.Common.Resources;
using MiroNor.Tests.TestSupport;
using Xunit;

namespace MiroNor.Tests.Portable
{
    /// <summary>
    /// The runner fills ServiceLocator.Instance and ModuleAssets' static state, so this class must
    /// not run beside other tests that use them.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public class RuntimeSetupTests
    {
        [Fact]
        public async Task StartRegistersAndInitializesEveryModuleAndShutdownEndsThem()
        {
            using var runtime = await PortableRuntime.StartAsync();

            // the app's own registration resolves through the locator the runner published, built on 012's services
            Assert.Same(runtime.Locator, ServiceLocator.Instance);
            // Same instance on both paths shows that the locator hands out one IAppControl,
            // including to the app's own factory.
            Assert.Same(runtime.Get<IAppControl>(), ServiceLocator.Instance.GetService<Greeter>().Instance.AppControl);
            Assert.NotNull(runtime.Get<IPolicyManager>());
            // 012's and 007's Initialize registered their app-state providers; the startup step registered the templates
            var state = runtime.AppState.GetAppState().ToDictionary(p => p.Key, p => p.Value.Value);
            Assert.Equal("10.1.2.3", state["LocalIpAddress"]);
            // Nothing is stored in the new database yet, so the restored state is active and
            // IsPaused is false.
            Assert.Equal(false, state["IsPaused"]);
            Assert.Contains("RemoteSettingsHash", state.Keys);
            Assert.Contains(ModuleAssets.AppStatusNotificationPauseTemplateKey, runtime.SystemNotifier.Templates);
            // The demanded-only service shows up as a log line while the start still succeeds.
            Assert.Contains(runtime.Logging.Lines, l => l.Contains("IAppStatusNotificationManager demanded by Test is not registered")); // not fatal

            await runtime.ShutdownAsync();

            // "Finished" follows "shutdown" in the log, so "shutdown" is the entry before the
            // last.
            Assert.Equal("shutdown", runtime.App.Log[runtime.App.Log.Count - 2]);
            // 012's Shutdown stopped listening to the status notification's actions
            ModuleAssets.OnAppStatusNotificationResponseReceived(null, ModuleAssets.AppStatusNotificationPauseAction);
            Assert.False(runtime.Dialog.HasPending);
        }

        [Fact]
        public async Task AMissingRequiredServiceFailsTheStartAndNamesIt()
        {
            // Reset by hand because this test builds the runtime without StartAsync.
            ServiceLocatorReset.Reset();
            using var runtime = new PortableRuntime();

            // Start is awaited directly, without Wait, because it is expected to throw rather than
            // hang.
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => runtime.CreateSetup(withWifi: false).Start());

            Assert.Contains("MiroNor.Common.Device.IWifiManager (required by Commmon)", error.Message);
            Assert.DoesNotContain("IAppStatusNotificationManager", error.Message); // demanded only: logged, not fatal
            // A failed start publishes no locator, and the app was registered but never
            // initialised.
            Assert.Null(ServiceLocator.Instance);
            Assert.Equal(new[] { "register" }, runtime.App.Log);
        }

        [Fact]
        public async Task LifetimeEventsFollowTheHostThePauseAndTheShutdown()
        {
            using var runtime = await PortableRuntime.StartAsync();
            var lifetime = runtime.Get<IAppLifetime>();
            var host = runtime.Get<ICanTriggerAppLifetime>();

            // The host side drives the lifetime: IsStarted becomes true here and false again after
            // the shutdown.
            host.AppIsStarted();
            Assert.True(lifetime.IsStarted);
            host.AppIsActivated();
            host.AppIsDeactivated();
            // Pausing asks for a confirmation; answering yes makes TryPauseAsync return true and
            // raises the Paused event.
            var pausing = runtime.Get<IAppControl>().TryPauseAsync();
            runtime.Dialog.Next().Answer(true);
            Assert.True(await pausing.WaitAsync(PortableRuntime.Wait));
            await runtime.ShutdownAsync();

            Assert.False(lifetime.IsStarted);
            // restoring the stored (default: active) state at initialisation resumes the app
            Assert.Equal(new[] { "register", "initialize", "Resumed", "Initialized", "Started", "Activated", "Deactivated", "Paused", "Stopped", "Finishing", "shutdown", "Finished" },
                runtime.App.Log);
        }
    }
}

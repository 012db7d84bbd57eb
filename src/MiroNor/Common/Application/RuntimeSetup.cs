/*
 * Collects a fluent description of an app's start and runs it once. The builder methods only
 * append to lists, and Start reads them as they are at that moment. Start builds a
 * SimpleServiceLocator through every set-up, publishes it globally and keeps it in _locator. That
 * field marks the instance as started and is the locator Shutdown reuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Device;
using MiroNor.Common.Log;

namespace MiroNor.Common.Application
{
    /// <summary>
    /// Runs an application's set-up with the set-ups it depends on (see <see cref="IRuntimeSetup"/>).
    /// </summary>
    /// <remarks>
    /// Start: each set-up's RegisterServices (dependencies in order, then the app's own); the platform's registrations;
    /// the before-startup steps; the check of the services (a missing required one fails the start, a missing demanded
    /// one is logged); <see cref="Device.ServiceLocator.Instance"/>; AppIsInitializing; each set-up's Initialize in the
    /// same order; the startup steps; AppIsInitialized. The host raises AppIsStarted when the app is shown.
    /// Shutdown: AppIsStopped (when started), AppIsFinishing, each set-up's Shutdown in reverse order, AppIsFinished.
    /// </remarks>
    public sealed class RuntimeSetup : IRuntimeSetup
    {
        /// <summary>
        /// Module set-ups in the order they were added, without repeats and never containing Setup
        /// itself.
        /// </summary>
        private readonly List<IAppSetup> _dependencies = new List<IAppSetup>();
        private readonly List<Action<IServiceContainerBuilder>> _platformRegistrations = new List<Action<IServiceContainerBuilder>>();
        private readonly List<Func<IServiceContainerBuilder, Task>> _beforeStartup = new List<Func<IServiceContainerBuilder, Task>>();
        private readonly List<Func<IServiceLocator, CancellationToken, Task>> _startup = new List<Func<IServiceLocator, CancellationToken, Task>>();
        /// <summary>
        /// This is set only after the service check passes; while non-null it blocks a second Start
        /// and allows Shutdown.
        /// </summary>
        private SimpleServiceLocator _locator;

        private RuntimeSetup([NotNull] IAppSetup setup)
        {
            Setup = setup ?? throw new ArgumentNullException(nameof(setup));
        }

        [NotNull]
        public static IRuntimeSetup For([NotNull] IAppSetup setup)
        {
            return new RuntimeSetup(setup);
        }

        public IAppSetup Setup { get; }

        /// <summary>
        /// A new list is built on every read: DependsOn(A) then DependsOn(B) yields [A, B, Setup].
        /// </summary>
        public IReadOnlyList<IAppSetup> Setups => _dependencies.Concat(new[] { Setup }).ToList();

        public IRuntimeSetup DependsOn(IAppSetup setup)
        {
            if (setup == null)
                throw new ArgumentNullException(nameof(setup));

            // Adding Setup or an already added set-up is ignored, so each one registers and
            // initialises once; DependsOn(A).DependsOn(A) still gives [A, Setup].
            if (setup != Setup && !_dependencies.Contains(setup))
                _dependencies.Add(setup);
            return this;
        }

        public IRuntimeSetup WithPlatform(Action<IServiceContainerBuilder> registerServices)
        {
            _platformRegistrations.Add(registerServices ?? throw new ArgumentNullException(nameof(registerServices)));
            return this;
        }

        public IRuntimeSetup OnBeforeStartup(Func<IServiceContainerBuilder, Task> action)
        {
            _beforeStartup.Add(action ?? throw new ArgumentNullException(nameof(action)));
            return this;
        }

        public IRuntimeSetup OnStartup(Func<IServiceLocator, CancellationToken, Task> action)
        {
            _startup.Add(action ?? throw new ArgumentNullException(nameof(action)));
            return this;
        }

        public async Task<IServiceLocator> Start(CancellationToken cancellation = default)
        {
            // A start that failed before the locator was stored leaves _locator null, so Start can
            // then be called again.
            if (_locator != null)
                throw new InvalidOperationException("The runtime set-up has been started already.");

            var locator = new SimpleServiceLocator();
            // The same object serves as the builder during registration and as the locator
            // afterwards.
            IServiceContainerBuilder builder = locator;
            // The list is taken once, so registration, the check and initialisation all use the
            // same set-ups in the same order.
            var setups = Setups;

            foreach (var setup in setups)
                await setup.RegisterServices(builder);
            // Platform registrations are synchronous and run in the order they were added.
            foreach (var registerServices in _platformRegistrations)
                registerServices(builder);
            foreach (var action in _beforeStartup)
                await action(builder);

            // This throws before the global locator is set, so a failed check leaves
            // ServiceLocator.Instance unchanged and this instance unstarted.
            CheckServices(locator, setups);

            Device.ServiceLocator.Instance = locator;
            _locator = locator;

            using (var lifetime = locator.GetService<ICanTriggerAppLifetime>())
            {
                // If Instance is null, the ?. calls skip the lifecycle events, and the set-ups
                // still initialise.
                lifetime.Instance?.AppIsInitializing();

                foreach (var setup in setups)
                    await setup.Initialize(locator, cancellation);

                // The portable default runs only when no startup step was added; adding any step
                // replaces it.
                if (_startup.Count == 0)
                    await locator.StartupPortable(cancellation);
                foreach (var action in _startup)
                    await action(locator, cancellation);

                lifetime.Instance?.AppIsInitialized();
            }

            return locator;
        }

        public async Task Shutdown(CancellationToken cancellation = default)
        {
            // Shutdown works on the locator of an earlier Start and throws if Start never got that
            // far.
            var locator = _locator ?? throw new InvalidOperationException("The runtime set-up has not been started.");

            using (var lifetime = locator.GetService<IAppLifetime>())
            using (var trigger = locator.GetService<ICanTriggerAppLifetime>())
            {
                // AppIsStopped is raised only when the lifetime reports the app as started; a null
                // lifetime counts as not started.
                if (lifetime.Instance?.IsStarted == true)
                    trigger.Instance?.AppIsStopped();
                trigger.Instance?.AppIsFinishing();

                // This runs in the reverse of Setups, so [A, B, Setup] shuts down Setup, then B,
                // then A.
                foreach (var setup in Setups.Reverse())
                    await setup.Shutdown(locator, cancellation);

                trigger.Instance?.AppIsFinished();
            }
        }

        /// <summary>
        /// Every missing required service across all set-ups is collected before throwing, so one
        /// exception lists them all; missing demanded services are only logged.
        /// </summary>
        private static void CheckServices(SimpleServiceLocator locator, IEnumerable<IAppSetup> setups)
        {
            var missingRequired = new List<string>();
            using (var logging = locator.GetService<ILogging>())
            {
                foreach (var setup in setups)
                {
                    // A null Definition gives a null key, which shows as empty text in the
                    // messages.
                    string key = setup.Definition?.ApplicationKey;
                    // A null RequiredServices or DemandedServices list counts as empty.
                    foreach (var type in (setup.RequiredServices ?? Enumerable.Empty<Type>()).Where(t => !locator.Supports(t)))
                        missingRequired.Add($"{type.FullName} (required by {key})");
                    foreach (var type in (setup.DemandedServices ?? Enumerable.Empty<Type>()).Where(t => !locator.Supports(t)))
                        logging.Instance?.Diagnostic($"[{nameof(RuntimeSetup)}] The service {type.FullName} demanded by {key} is not registered.");
                }
            }

            if (missingRequired.Count > 0)
                throw new InvalidOperationException("Required services are not registered: " + string.Join(", ", missingRequired.Distinct()));
        }
    }
}

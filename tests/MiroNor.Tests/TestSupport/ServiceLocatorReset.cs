using System;
using System.Reflection;
using MiroNor.Common.Device;
using MiroNor.Common.Resources;
using Xunit;

namespace MiroNor.Tests.TestSupport
{
    /// <summary>
    /// MiroNor.Common.Device.ServiceLocator.Instance can be set only once per process (the app sets it once at
    /// start-up); tests that start a runtime clear it before and after, and run in the "Runtime" collection.
    /// The process-wide state of ModuleAssets goes back to how a new process finds it too: every AppControl subscribes
    /// to its static shortcut events for good (one per process in the app), and 008's ModuleAssets wraps its static
    /// shortcuts on every construction; left alone, the apps of earlier tests would answer a later test's shortcut.
    /// </summary>
    public static class ServiceLocatorReset
    {
        private const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Static;
        private const BindingFlags Instance = BindingFlags.NonPublic | BindingFlags.Instance;

        public static void Reset()
        {
            typeof(MiroNor.Common.Device.ServiceLocator)
                .GetField("_instance", Static)
                .SetValue(null, null);

            foreach (var e in typeof(ModuleAssets).GetEvents(BindingFlags.Public | BindingFlags.Static))
                typeof(ModuleAssets).GetField(e.Name, Static).SetValue(null, null);
            ResetShortcut(nameof(ModuleAssets.PauseShortcut));
            ResetShortcut(nameof(ModuleAssets.ResumeShortcut));
        }

        /// <summary>Unwraps the portable shortcut from 008's wrappers and makes it inactive, with no listeners.</summary>
        private static void ResetShortcut(string name)
        {
            var property = typeof(ModuleAssets).GetProperty(name, BindingFlags.Public | BindingFlags.Static);
            var shortcut = (IShortcut)property.GetValue(null);
            FieldInfo inner;
            while ((inner = shortcut.GetType().GetField("_shortcut", Instance)) != null)
                shortcut = (IShortcut)inner.GetValue(shortcut);
            typeof(Shortcut).GetField(nameof(Shortcut.Updated), Instance).SetValue(shortcut, null);
            typeof(Shortcut).GetProperty(nameof(Shortcut.Active)).SetValue(shortcut, false);
            property.SetValue(null, shortcut);
        }
    }

    /// <summary>
    /// Tests that use process-wide state (ServiceLocator.Instance, the static events of ModuleAssets, LoadingOverlay.Current)
    /// run one at a time and never beside other tests.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class RuntimeCollection
    {
        public const string Name = "Runtime";
    }
}

using System.Reflection;
using Xunit;

namespace MiroNor.Tests.TestSupport
{
    /// <summary>
    /// MiroNor.Common.Device.ServiceLocator.Instance can be set only once per process (the app sets it once at
    /// start-up); tests that start a runtime clear it before and after, and run in the "Runtime" collection.
    /// </summary>
    public static class ServiceLocatorReset
    {
        public static void Reset()
        {
            typeof(MiroNor.Common.Device.ServiceLocator)
                .GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, null);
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

/*
 * Holds a process-wide locator that may be assigned once, plus a default locator preloaded with
 * the default clock.
 */
using System;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Timing;

namespace MiroNor.Common.Device
{
    public static class ServiceLocator
    {
        private static IServiceLocator _instance;

        public static IServiceLocator Instance
        {
            get => _instance;
            set
            {
                // Reassigning the same reference is allowed; any other value, null included,
                // throws once a locator is set.
                if (_instance != null
                    && !ReferenceEquals(_instance, value))
                    throw new InvalidOperationException(
                        $"The {nameof(Device)}.{nameof(ServiceLocator)}.{nameof(Instance)} can only be set once!");

                _instance = value;
            }
        }

        public static IServiceLocatorAndInquiry Default { get; } =
            new SimpleServiceLocator().Register<IClock>(Timing.Clock.Default);
    }
}

/*
 * Instance wrapper over one lazily created FrameworkStrings instance shared across all instances.
 */
namespace MiroNor.Common.Resources
{
    public class LocalizedStrings
    {
        private static FrameworkStrings _frameworkStrings;
        public FrameworkStrings FrameworkStrings => _frameworkStrings ?? (_frameworkStrings = new FrameworkStrings());
    }
}

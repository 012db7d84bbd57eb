// Stands in for Xamarin.Essentials.AppInfo (the package is not served for .NET): on a desktop the name of the
// program that was started (its entry assembly) plays the part of the Android package name.
using System.Reflection;

namespace Xamarin.Essentials
{
    /// <summary>Information about the application.</summary>
    public static class AppInfo
    {
        /// <summary>Gets the package name (application identifier) of the application.</summary>
        public static string PackageName => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Name;
    }
}

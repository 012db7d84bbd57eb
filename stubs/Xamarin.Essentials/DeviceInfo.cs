// Stands in for Xamarin.Essentials.DeviceInfo (the package is not served for .NET): the version of the
// operating system the program runs on.
using System;

namespace Xamarin.Essentials
{
    /// <summary>Information about the device.</summary>
    public static class DeviceInfo
    {
        /// <summary>Gets the version of the operating system.</summary>
        public static Version Version => Environment.OSVersion.Version;
    }
}

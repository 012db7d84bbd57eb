/*
 * Maps the platform reported by Environment.OSVersion to the OperatingSystems enum.
 */
using System;

namespace MiroNor.Common.Device
{
    public static class OperatingSystemsUtil
    {
        /// <summary>
        /// Returns the current operating system.
        /// </summary>
        /// <remarks>This method is based on <see cref="Environment.OSVersion"/>.</remarks>
        public static OperatingSystems Current
        {
            get
            {
                // All three Windows platform ids collapse to Windows; any id not listed, such as
                // Xbox, gives Unknown.
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Win32S:
                    case PlatformID.Win32Windows:
                    case PlatformID.Win32NT:
                        return OperatingSystems.Windows;
                    // Every Unix report maps to Linux, so a runtime that reports macOS as Unix
                    // also yields Linux here.
                    case PlatformID.Unix:
                        return OperatingSystems.Linux;
                    case PlatformID.MacOSX:
                        return OperatingSystems.MacOS;
                    default:
                        return OperatingSystems.Unknown;
                }
            }
        }
    }
}

/*
 * Shared base for the auth settings: fixes the application key to "Auth", reports the executing
 * assembly's version cut to major.minor, and leaves the settings type to subclasses.
 */
using System;
using System.Reflection;
using MiroNor.Common;
using MiroNor.Common.Configuration;

namespace MiroNor.Authorization.Common
{
    public abstract class AuthSettings : IAppSettings
    {
        private static readonly Lazy<string> AppVersion = new Lazy<string>(() =>
        {
            var temp = Assembly.GetExecutingAssembly().GetName().Version;
            var version = new Version(temp.Major, temp.Minor);
            return version.ToString();
        });

        public abstract SettingsType SettingsType { get; }

        public string ApplicationKey => "Auth";

        public virtual string ApplicationVersion => AppVersion.Value;
    }
}

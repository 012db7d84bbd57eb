/*
 * Holds an application version string exactly as given, without parsing.
 */
namespace MiroNor.Common.Application
{
    public class AppVersion : IAppVersion
    {
        public AppVersion(string version)
        {
            Version = version;
        }

        public string Version { get; }
    }
}

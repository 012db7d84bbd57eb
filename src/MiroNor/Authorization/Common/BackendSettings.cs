/*
 * Application-level auth settings: inherit the "Auth" key and version, and add the enabled
 * provider list and the password rule with its multilingual message.
 */
using MiroNor.Common;
using MiroNor.Common.Configuration;
using MiroNor.Common.Text;

namespace MiroNor.Authorization.Common
{
    public sealed class BackendSettings : AuthSettings
    {
        public override SettingsType SettingsType => SettingsType.Application;
        public string EnabledAuthorizationProviders { get; set; }
        public string PasswordValidationRegex { get; set; }

        public MultiLingualText PasswordValidationText { get; set; }
    }
}

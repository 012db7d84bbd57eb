using System;
using System.Runtime.Serialization;

namespace MiroNor.Configuration.Common.Model
{
    /// <summary>
    /// Represents different types of settings based on their intended scope of use.
    /// </summary>
    /// <remarks>
    /// Certain scopes may imply authentication/authorization requirements for those settings.
    /// </remarks>
    [DataContract(Namespace = "")]
    [Flags]
    public enum SettingScope
    {
        /// <summary>
        /// The scope has not been defined.
        /// </summary>
        [EnumMember]
        Undefined = 0,

        /// <summary>
        /// Requesting the retrieval of system settings with this scope does not require the identity of the application
        /// or the customer tenant number to be included in the request.
        /// </summary>
        /// <remarks>
        /// This scope is useful for setting category that has been defined for initiating application startup and for retrieving user specific credentials.
        /// A retrieval request with this scope simply asks only for the applicable URL to the system settings web service, to which any
        /// succeeding settings retrieval calls is then targeted.
        /// </remarks>
        [EnumMember]
        Unauthorized = 1 << 0,

        /// <summary>
        /// A setting with this scope is intended for client applications.
        /// </summary>
        /// <remarks>
        /// Requesting the retrieval of settings with this scope requires the identity of both the application
        /// and the client tenant number that the request is calling on behalf of.
        /// </remarks>
        [EnumMember]
        Client = 1 << 1,

        /// <summary>
        /// A setting with this scope is reserved for backend applications, for system level configuration.
        /// These settings should only be retreivable with the appropriate IIS user account.
        /// </summary>
        /// <remarks>
        /// Requesting the retrieval of settings with this scope requires the identity of both the application
        /// and the server name. This is because the Configuration Registration Mechanism only registers Published
        /// MiroNor Backend IIS Services, created by Deployment Process. That's why they are implicitly embedded by looking at webserver identity
        /// <br/> No other application is integrated (therefor is warranted) for Backend Settings/Resources Management, unless being within the
        /// IIS Configuration Management.
        /// </remarks>
        [EnumMember]
        Backend = 1 << 2 
    }
}

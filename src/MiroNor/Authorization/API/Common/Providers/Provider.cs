using System.Runtime.Serialization;

namespace MiroNor.Authorization.API.Common.Providers
{
    /// <summary>
    /// Represents a provider.
    /// </summary>
    [DataContract(Namespace = "")]
    public class Provider
    {
        /// <summary>
        /// Display name for provider.
        /// </summary>
        [DataMember] public string Name { get; set; }
    }
}

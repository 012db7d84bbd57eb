using System.Runtime.Serialization;
using MiroNor.Authorization.Common.Model;

namespace MiroNor.Authorization.API.Common.Providers
{
    /// <summary>
    /// Data contract with all details about a provider.
    /// </summary>
    [DataContract(Namespace = "")]
    public class ProviderDetails : ProviderInfo, IProviderDetails
    {
        /// <summary>
        /// The configruation xml.
        /// </summary>
        [DataMember]
        public string Configuration { get; set; }

        /// <summary>
        /// Indicates if the provider is a primary principal source.
        /// </summary>
        [DataMember]
        public bool IsPrimaryPrincipalSource { get; set; }
    }
}

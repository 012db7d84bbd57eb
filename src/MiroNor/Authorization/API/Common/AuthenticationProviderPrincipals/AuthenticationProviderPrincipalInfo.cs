using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Linq;
using MiroNor.Authorization.API.Common.Principals;
using MiroNor.Authorization.API.Common.Providers;
using MiroNor.Authorization.Common.Model;

namespace MiroNor.Authorization.API.Common.AuthenticationProviderPrincipals
{
    /// <summary>
    /// Authentication provider principal info
    /// </summary>
    [DataContract(Namespace = "")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class AuthenticationProviderPrincipalInfo : IAuthenticationProviderPrincipalInfo
    {
        /// <summary>
        /// Database id.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// The Domain referenced
        /// </summary>
        [DataMember]
        public Guid DomainId { get; set; }

        /// <summary>
        /// The referenced Authentication Provider
        /// </summary>
        [DataMember]
        public ProviderDetails Provider { get; set; }

        /// <summary>
        /// The referenced Principal
        /// </summary>
        [DataMember]
        public PrincipalDetails Principal { get; set; }

        /// <summary>
        /// The default login user id of an AD/LDAP.
        /// </summary>
        [DataMember]
        public XElement ProviderData { get; set; }

        /// <summary>
        /// The interface exposes Principal and Provider as interfaces, while the serialized
        /// properties stay concrete so the data contract serializer knows which types to create.
        /// These explicit members return the same objects, so reading through either view sees the
        /// same data.
        /// </summary>
        IPrincipalDetails IAuthenticationProviderPrincipalInfo.Principal => Principal;
        IProviderDetails IAuthenticationProviderPrincipalInfo.Provider => Provider;
    }
}

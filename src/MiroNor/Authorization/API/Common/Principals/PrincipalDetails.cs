/*
 * Extends the principal data contract with the domains and authentication providers linked to it;
 * both lists start as empty sequences rather than null. The concrete ProviderDetails list is also
 * exposed through IHasProviders as IProviderDetails.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MiroNor.Authorization.API.Common.Providers;
using MiroNor.Authorization.Common.Model;

namespace MiroNor.Authorization.API.Common.Principals
{
    /// <summary>
    /// Detailed information about principal
    /// </summary>
    [DataContract(Namespace = "")]
    public class PrincipalDetails : PrincipalInfo, IPrincipalDetails, IHasProviders
    {
        /// <summary>
        /// Linked domains.
        /// </summary>
        [DataMember]
        public IEnumerable<IDomainInfo> Domains { get; set; } = Enumerable.Empty<IDomainInfo>();

        /// <summary>
        /// This explicit interface view returns the same sequence as the public Providers property,
        /// and IgnoreDataMember keeps it out of serialization so the providers are written only
        /// once.
        /// </summary>
        [IgnoreDataMember]
        IEnumerable<IProviderDetails> IHasProviders.Providers =>
            Providers;

        /// <summary>
        /// Linked authentication providers
        /// </summary>
        [DataMember]
        public IEnumerable<ProviderDetails> Providers { get; set; } = Enumerable.Empty<ProviderDetails>();
    }
}

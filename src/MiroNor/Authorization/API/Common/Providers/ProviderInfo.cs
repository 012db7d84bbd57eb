using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MiroNor.Authorization.API.Common.Roles;
using MiroNor.Authorization.Common.Model;

namespace MiroNor.Authorization.API.Common.Providers
{
    /// <summary>
    /// Data contract with minimal information for a provider.
    /// </summary>
    [DataContract(Namespace = "")]
    public class ProviderInfo : IProviderInfo, IHasDefaultRoles
    {
        /// <summary>
        /// Id of the provider.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// The id of the domain
        /// </summary>
        [DataMember]
        public Guid DomainId { get; set; }

        /// <summary>
        /// Display name for the provider.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Authentication provider type
        /// </summary>
        [DataMember]
        public string Type { get; set; }

        /// <summary>
        /// Order
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Covariance hands out the same DefaultRoles sequence as IRoleInfo without copying. It
        /// starts empty, so it is null only if a caller assigns null to DefaultRoles.
        /// </summary>
        [IgnoreDataMember]
        IEnumerable<IRoleInfo> IHasDefaultRoles.DefaultRoles => DefaultRoles;

        /// <summary>
        /// Default roles
        /// </summary>
        [DataMember]
        public IEnumerable<RoleInfo> DefaultRoles { get; set; } = Enumerable.Empty<RoleInfo>();
    }
}

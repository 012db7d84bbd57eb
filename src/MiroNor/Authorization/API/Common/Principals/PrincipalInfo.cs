using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MiroNor.Authorization.API.Common.Domains;
using MiroNor.Authorization.API.Common.Roles;
using MiroNor.Authorization.Common.Model;

namespace MiroNor.Authorization.API.Common.Principals
{
    /// <summary>
    /// Information about principal.
    /// </summary>
    [DataContract(Namespace = "")]
    public class PrincipalInfo : IPrincipalInfo
    {
        /// <summary>
        /// Id of principal.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Id of the domain.
        /// </summary>
        [DataMember]
        public Guid DomainId { get; set; }

        /// <summary>
        /// Principal name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Indicates if the principal is a group or a user.
        /// </summary>
        [DataMember]
        public bool IsGroup { get; set; }

        /// <summary>
        /// Gets or sets the domainInfo.
        /// </summary>
        public DomainInfo Domain { get; set; }

        /// <summary>
        /// The explicit implementation lets the public property keep the concrete DomainInfo type
        /// while still satisfying the interface. It returns the same instance, so it is null
        /// whenever Domain is unset.
        /// </summary>
        [IgnoreDataMember]
        IDomainInfo IPrincipalInfo.Domain => Domain;

        /// <summary>
        /// Covariance lets the RoleInfo sequence be returned as IRoleInfo without copying. Because
        /// Roles starts as an empty sequence, this is null only if a caller sets Roles to null.
        /// </summary>
        [IgnoreDataMember]
        IEnumerable<IRoleInfo> IPrincipalInfo.Roles => Roles;

        /// <summary>
        /// Attached roles.
        /// </summary>
        [DataMember]
        public IEnumerable<RoleInfo> Roles { get; set; } = Enumerable.Empty<RoleInfo>();
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MiroNor.Authorization.Common.Model;

namespace MiroNor.Authorization.API.Common.Roles
{
    /// <summary>
    /// Minimal information about a role.
    /// </summary>
    [DataContract(Namespace = "")]
    public class RoleInfo : IRoleInfo
    {
        /// <summary>
        /// Id of role.
        /// </summary>
        [DataMember] public Guid Id { get; set; }
        
        /// <summary>
        /// Id of the parent domain.
        /// </summary>
        [DataMember] public Guid DomainId { get; set; }

        /// <summary>
        /// Display name for role.
        /// </summary>
        [DataMember] public string Name { get; set; }

        /// <summary>
        /// Role usage type
        /// </summary>
        [DataMember] public RoleScope Usage { get; set; }

        /// <summary>
        /// The public property keeps the concrete RoleInfo element type for the data contract.
        /// Covariance lets the same sequence serve as IRoleInfo without a copy.
        /// </summary>
        IEnumerable<IRoleInfo> IRoleInfo.ImplicitRoles => ImplicitRoles;

        /// <summary>
        /// The implicit roles this role has.
        /// </summary>
        [DataMember] public IEnumerable<RoleInfo> ImplicitRoles { get; set; } = Enumerable.Empty<RoleInfo>();
    }
}

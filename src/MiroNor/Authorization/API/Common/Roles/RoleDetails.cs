using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MiroNor.Authorization.Common.Model;

namespace MiroNor.Authorization.API.Common.Roles
{
    /// <summary>
    /// A data contract with all details about a role.
    /// </summary>
    [DataContract(Namespace = "")]
    public sealed class RoleDetails : IRoleDetails
    {
        /// <summary>
        /// Id of the role
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Id of the parent domain.
        /// </summary>
        [DataMember]
        public Guid DomainId { get; set; }

        /// <summary>
        /// Role name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Role usage type
        /// </summary>
        [DataMember]
        public RoleScope Usage { get; set; }

        /// <summary>
        /// All rols that this role also implies.
        /// </summary>
        [DataMember]
        public IEnumerable<IRoleInfo> ImplicitRoles { get; set; } = Enumerable.Empty<RoleInfo>();

        /// <summary>
        /// Principals attached to this roles directly.
        /// </summary>
        [DataMember]
        public IEnumerable<LinkedPrincipal> Principals { get; set; } = Enumerable.Empty<LinkedPrincipal>();

        /// <summary>
        /// Create a Role details object from a role info object
        /// </summary>
        /// <param name="role">Role to copy values from</param>
        /// <param name="principals">a list of LinkedPrincipals</param>
        /// <returns></returns>
        public static RoleDetails Create(IRoleInfo role, IEnumerable<LinkedPrincipal> principals)
        {
            // The role must be non-null, or member access throws. Sequences are assigned by
            // reference, not copied, so later changes to the source collections show through. A
            // null principals argument replaces the empty default with null.
            return new RoleDetails
            {
                Id = role.Id,
                DomainId = role.DomainId,
                Name = role.Name,
                ImplicitRoles = role.ImplicitRoles,
                Usage = role.Usage,
                Principals = principals
            };
        }
    }
}

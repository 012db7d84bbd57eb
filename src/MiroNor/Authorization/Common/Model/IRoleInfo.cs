/*
 * Role entity with a usage scope and a sequence of implicit roles, together with the RoleScope
 * enum that the scope uses.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MiroNor.Common;
using MiroNor.Common.Persistance;

namespace MiroNor.Authorization.Common.Model {
    public interface IRoleInfo: IRole, IEntity {
        RoleScope Usage { get; }
        IEnumerable<IRoleInfo> ImplicitRoles { get; }
    }

    /// <summary>
    /// Marked for data-contract serialization; the members carry the explicit values 0 and 1.
    /// </summary>
    [DataContract]
    public enum RoleScope {
        [EnumMember]
        Internal = 0,

        [EnumMember]
        Profile = 1,
    }
}

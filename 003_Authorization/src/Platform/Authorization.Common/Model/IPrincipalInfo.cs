using System.Collections.Generic;
using Guards;
using MiroNor.Common;

namespace MiroNor.Authorization.Common.Model {
    public interface IPrincipalInfo: IEntity {
        string Name { get; }
        IDomainInfo Domain { get; }

        IEnumerable<IRoleInfo> Roles { get; }
    }
}

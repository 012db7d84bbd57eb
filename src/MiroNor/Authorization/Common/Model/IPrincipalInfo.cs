/*
 * Stored principal summary: a name, one domain and a sequence of role infos, all as entities.
 */
using System.Collections.Generic;
using MiroNor.Common;
using MiroNor.Common.Persistance;

namespace MiroNor.Authorization.Common.Model {
    public interface IPrincipalInfo: IEntity {
        string Name { get; }
        IDomainInfo Domain { get; }

        IEnumerable<IRoleInfo> Roles { get; }
    }
}

/*
 * Principal entity that adds a sequence of domain infos to the principal info.
 */
using System.Collections.Generic;
using MiroNor.Common;
using MiroNor.Common.Persistance;

namespace MiroNor.Authorization.Common.Model {
    public interface IPrincipalDetails: IPrincipalInfo, IEntity {
        IEnumerable<IDomainInfo> Domains { get; }
    }
}

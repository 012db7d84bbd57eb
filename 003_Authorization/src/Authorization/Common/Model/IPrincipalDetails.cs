using System.Collections.Generic;
using Guards;
using MiroNor.Common;

namespace MiroNor.Authorization.Common.Model {
    public interface IPrincipalDetails: IPrincipalInfo, IEntity {
        IEnumerable<IDomainInfo> Domains { get; }
    }
}

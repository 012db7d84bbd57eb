/*
 * Role info extended with a settable sequence of linked principals.
 */
using System.Collections.Generic;
using MiroNor.Common;
using MiroNor.Common.Persistance;

namespace MiroNor.Authorization.Common.Model {
    public interface IRoleDetails : IRoleInfo {
        IEnumerable<LinkedPrincipal> Principals { get; set; }
    }
}

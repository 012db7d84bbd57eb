/*
 * Implemented by types that expose a sequence of default role infos.
 */
using System.Collections.Generic;
using MiroNor.Common.Persistance;

namespace MiroNor.Authorization.Common.Model {
    public interface IHasDefaultRoles {
        IEnumerable<IRoleInfo> DefaultRoles { get; }
    }
}

/*
 * Read-only view of a principal: its id and name, a single Domain next to a Domains sequence, and
 * its roles.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Persistance;

namespace MiroNor.Authorization.Common {
    public interface IPrincipal {
        Guid Id { get; }

        string Name { get; }

        IDomain Domain { get; }

        IEnumerable<IDomain> Domains { get; }

        IEnumerable<IRole> Roles { get; }
    }
}

/*
 * A stored domain entity with a Huid, an optional parent id and a name.
 */
using System;
using MiroNor.Common.Persistance;

namespace MiroNor.Authorization.Common.Model {
    public interface IDomainInfo: IEntity {
        Guid Huid { get; }

        Guid? ParentId { get; }

        string Name { get; }
    }
}

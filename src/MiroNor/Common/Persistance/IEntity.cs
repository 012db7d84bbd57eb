using System;

namespace MiroNor.Common.Persistance {
    /// <summary>
    /// A stored item: its own id and the id of the domain it belongs to.
    /// </summary>
    public interface IEntity {
        Guid Id { get; }

        /// <summary>
        /// Read-only, so an entity cannot be moved to another domain through this interface.
        /// </summary>
        Guid DomainId { get; }
    }
}

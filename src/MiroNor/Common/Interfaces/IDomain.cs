using System;

namespace MiroNor.Common.Interfaces
{
    /// <summary>
    /// A domain (tenant) users belong to.
    /// </summary>
    public interface IDomain
    {
        /// <summary>
        /// The domain's hierarchical id; a Huid converts to and from Guid implicitly.
        /// </summary>
        Guid Huid { get; }

        string Name { get; }
    }
}

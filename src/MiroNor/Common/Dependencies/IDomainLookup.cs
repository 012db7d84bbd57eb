using System;

namespace MiroNor.Common.Dependencies
{
    /// <summary>
    /// Gives the instance of a service that belongs to a domain.
    /// </summary>
    public interface IDomainLookup<out TService>
    {
        /// <summary>
        /// Keyed by the domain's Guid, whereas the locators take a Huid.
        /// </summary>
        TService this[Guid domainId] { get; }
    }
}

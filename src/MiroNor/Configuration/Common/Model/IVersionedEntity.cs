using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Configuration.Common.Model
{
    /// <summary>
    /// Represents any system entities which are associated to specific product versions.
    /// </summary>
    public interface IVersionedEntity
    {
        /// <summary>
        /// First product version this entity applies to; never null. A null UntilVersion leaves the
        /// range open-ended.
        /// </summary>
        [NotNull]
        Version FromVersion { get; }

        /// <summary>
        /// The last product version that this entity applies to.
        /// This property may be null if the entity is currently applicable.
        /// </summary>
        [CanBeNull]
        Version UntilVersion { get; }
    }
}

using System.Collections.Generic;
using MiroNor.Common.Annotations;
using MiroNor.Common.Device;
using MiroNor.Common.Parameters;

namespace MiroNor.Configuration.Common.Model
{
    /// <summary>
    /// Represents definition for an individual system-wide setting,
    /// comprising *application/component version information.
    /// </summary>
    /// <remarks>
    /// Instances of this class are long-lived.
    /// </remarks>
    /// <seealso cref="ISettingMetadata"/>
    /// <seealso cref="ISettingValue"/> 
    public interface ISettingDefinition : IVersionedEntity
    {
        /// <summary>
        /// Returns the name of the module this setting belongs to.
        /// </summary>
        [NotNull]
        string Module { get; }

        /// <summary>
        /// Returns the unique (key) name of this setting.
        /// This name is assigned as part of the Settings Metadata creation/management.
        /// <br/> Normally this is the *settings parameter name* that is unique within the scope of a *Module*.
        /// </summary>
        [NotNull]
        string Name { get; }

        /// <summary>
        /// value *type*.
        /// </summary>
        ValueTypes ValueType { get; }

        /// <summary>
        /// Applicable scope for this setting definition.
        /// </summary>
        SettingScope Scope { get; }

        /// <summary>
        /// Returns the platforms on which this setting is active.
        /// </summary>
        [NotNull]
        IEnumerable<OperatingSystems> Platforms { get; }

        /// <summary>
        /// Sets the default value for this setting.
        /// Must not be associated with any specific system component version,
        /// or a customer/tenant combination.
        /// </summary>
        [CanBeNull]
        TypedValue DefaultValue { get; }

        /// <summary>
        /// The metadata for this setting.
        /// </summary>
        [CanBeNull]
        string Metadata { get; }
    }
}

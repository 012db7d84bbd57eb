using System.Collections.Generic;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;
using MiroNor.Common.Text;

namespace MiroNor.Configuration.Common.Model
{
    /// <summary>
    /// Represents predefined metadata for the system settings, which may optionally include
    /// a list of example values, a list of permissible values, and/or a collection of dependency logic scripts.
    /// <br/>
    /// e.g. Setting description, Type, list of options, regular expression constraint, default
    /// option.
    /// </summary>
    /// <remarks>
    /// Instances of this class are long-lived.
    /// </remarks>
    public interface ISettingMetadata
    {
        /// <summary>
        /// Key of this metadata, declared never null.
        /// </summary>
        [NotNull]
        string Key { get; }

        /// <summary>
        /// ISettingDefinition carries its own ValueType as a separate property. Code that combines
        /// a definition with its metadata should not assume the two agree unless it checks. Options
        /// hold TypedValues, which are read under this metadata's type.
        /// </summary>
        ValueTypes ValueType { get; }

        /// <summary>
        /// Gets the friendly name for the setting.
        /// </summary>
        [NotNull]
        MultiLingualText Name { get; }

        /// <summary>
        /// Gets a flag indicating the input mode. Valid values are InputMode.Default, InputMode.Multiple, and InputMode.Selector.
        /// </summary>
        InputMode InputMode { get; }

        /// <summary>
        /// Gets a collection containing the list of predefined options that can be associated with a value.
        /// </summary>
        [NotNull]
        IEnumerable<ISettingOption> Options { get; }

        /// <summary>
        /// Gets the expressions or constraints that the setting value must satisfy.
        /// </summary>
        [NotNull]
        IEnumerable<ISettingConstraint> Constraints { get; }
    }
}

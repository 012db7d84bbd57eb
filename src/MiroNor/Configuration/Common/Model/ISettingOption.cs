using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;
using MiroNor.Common.Text;

namespace MiroNor.Configuration.Common.Model
{
    /// <summary>
    /// Represents a predefined option for a particular setting.
    /// <br/> One of the <see cref="ISettingOption"/> must be selected as default for *Selector* or *Multiple InputModes*.  
    /// </summary>
    public interface ISettingOption
    {
        /// <summary>
        /// It's intended to be used in the script engine, to identify the selection.
        /// </summary>
        [NotNull]
        string Key { get; }

        /// <summary>
        /// The name of this option.
        /// </summary>
        [NotNull]
        MultiLingualText Name { get; }

        /// <summary>
        /// The option Value as a *TypedValue*
        /// </summary>
        [NotNull]
        TypedValue Value { get; }
    }
}

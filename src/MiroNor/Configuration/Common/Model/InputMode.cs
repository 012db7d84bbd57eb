using System;
using System.Runtime.Serialization;

namespace MiroNor.Configuration.Common.Model
{
    /// <summary>
    /// Specifies the input mode to use when capturing a value for a particular SettingDefinition.
    /// </summary>
    [DataContract(Namespace = "")]
    [Flags]
    public enum InputMode
    {
        /// <summary>
        /// Flags with bits 1, 2 and 4 and no zero member, so default(InputMode) matches no named
        /// mode.
        /// </summary>
        [EnumMember]
        Default = 1 << 0,

        [EnumMember]
        Selector = 1 << 1,

        [EnumMember]
        Multiple = 1 << 2
    }
}

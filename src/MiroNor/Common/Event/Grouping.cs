using System.Runtime.Serialization;

namespace MiroNor.Common.Event
{
    /// <summary>
    /// How a collection of event filters is combined together.
    /// </summary>
    [DataContract(Namespace = "")]
    public enum Grouping
    {
        /// <summary>A name should match <em>all</em> of the provided filters to be considered matched.</summary>
        [EnumMember] And,
        /// <summary>A name should match <em>at least one</em> of the provided filters to be considered matched.</summary>
        [EnumMember] Or,
        /// <summary>A name should match <em>exactly one</em> of the provided filters to be considered matched.</summary>
        [EnumMember] Xor,
    }
}

using System.Runtime.Serialization;

namespace MiroNor.Authorization.API.Common.Token
{
    /// <summary>
    /// Claim of one identity
    /// </summary>
    [DataContract(Namespace = "")]
    public class Claim
    {
        /// <summary>
        /// Type of claimed value
        /// </summary>
        [DataMember] public string Type { get; set; }

        /// <summary>
        /// Claimed value
        /// </summary>
        [DataMember] public string Value { get; set; }
    }
}

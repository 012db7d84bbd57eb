using System.Runtime.Serialization;

namespace MiroNor.Authorization.API.Common.Principals
{
    /// <summary>
    /// Principal information.
    /// </summary>
    [DataContract(Namespace = "")]
    public class Principal
    {
        /// <summary>
        /// Name of principal.
        /// </summary>
        [DataMember]
        public string Name { get; set; }
    }
}

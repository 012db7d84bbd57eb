using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using MiroNor.Authorization.Common.Model;

namespace MiroNor.Authorization.API.Common.Domains
{
    /// <summary>
    /// Minimal information about a domain
    /// </summary>
    [DataContract(Namespace = "")]
    public class DomainInfo : IDomainInfo
    {
        /// <summary>
        /// Id of domain.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Id of domain - same as Id.
        /// </summary>
        [DataMember]
        public Guid DomainId { get; set; }

        /// <summary>
        /// Specifies the human understandable id of the domain.
        /// </summary>
        [DataMember]
        public Guid Huid { get; set; }

        /// <summary>
        /// Id domain parent.
        /// </summary>
        [DataMember]
        public Guid? ParentId { get; set; }

        /// <summary>
        /// Display name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }
    }
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using MiroNor.Authorization.Common.Model;

namespace MiroNor.Authorization.API.Common.Sessions
{
    /// <summary>
    /// Represents a snapshot of a session.
    /// </summary>
    [DataContract(Namespace = "")]
    public class SessionDetails : ISession
    {
        /// <summary>
        /// Total unique session identifier.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Domain reference Guid.
        /// </summary>
        [DataMember]
        public Guid DomainId { get; set; }

        /// <summary>
        /// Last auth request claimed securityContext if user has roles in multiple contexts
        /// </summary>
        [DataMember]
        public Guid SecurityContext { get; set; }

        /// <summary>
        /// Date that this session was created at.
        /// </summary>
        [DataMember]
        public DateTime Created { get; set; }

        /// <summary>
        /// Date that this session was last updated at.
        /// </summary>
        [DataMember]
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// Refreference for authenticating Principal.
        /// </summary>
        [DataMember]
        public Guid PrincipalId { get; set; }

        /// <summary>
        /// Type of authentication used.
        /// </summary>
        [DataMember]
        // ReSharper disable once ArrangeAttributes
        [SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility", Justification = "Necessary for data object")]
        public string AuthProviderType { get; set; }

        /// <summary>
        /// Id of authentication provider used.
        /// </summary>
        [DataMember]
        // ReSharper disable once ArrangeAttributes
        [SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility", Justification = "Necessary for data object")]
        public string AuthProvider { get; set; }

        /// <summary>
        /// Browser useragent string.
        /// </summary>
        // ReSharper disable once ArrangeAttributes
        [SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility", Justification = "Necessary for data object")]
        [DataMember]
        public string UserAgent { get; set; }

        /// <summary>
        /// Remote IP address.
        /// </summary>
        // ReSharper disable once ArrangeAttributes
        [SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility", Justification = "Necessary for data object")]
        [DataMember]
        public string RemoteIp { get; set; }

        /// <summary>
        /// Principal name.
        /// </summary>
        [DataMember]
        public string PrincipalName { get; set; }
    }
}

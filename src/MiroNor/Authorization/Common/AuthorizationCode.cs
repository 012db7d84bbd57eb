using System;

namespace MiroNor.Authorization.Common
{
    /// <summary>
    /// Represents a single authorization code for OpenId Connect.
    /// </summary>
    public sealed class AuthorizationCode
    {
        /// <summary>
        /// Unique code identifier. It should be unfeasible for attackers to guess.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Name of the provider which will be used to verify the information provived to server during the login process.
        /// </summary>
        public string Provider { get; set; }

        /// <summary>
        /// Scope defined for the given authorization code and the user will access through its token.
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// List of roles available for the given user on the login process.
        /// </summary>
        public string[] Roles { get; set; }

        /// <summary>
        /// The date and time which this code was issued by the authorization server.
        /// </summary>
        public DateTime Issued { get; set; }

        /// <summary>
        /// The date and time which this code should expire to avoid unauthorized access from outdated sessions.
        /// </summary>
        public DateTime Expires { get; set; }
    }
}

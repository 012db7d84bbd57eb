using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using MiroNor.Authorization.Common.Model;

namespace MiroNor.Authorization.API.Common.Token
{
    /// <summary>
    /// Token response.
    /// </summary>
    [DataContract(Namespace="")]
    // ReSharper disable once ClassNeverInstantiated.Global
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class TokenResponse : ITokenInfo
    {
        /// <summary>
        /// The access token
        /// </summary>
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// The type of token. Currently this is always returned as 'bearer'.
        /// </summary>
        [DataMember(Name = "token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// The number of seconds from Issued until the 'expires_in' time. This is not the epoch time of the ExpiresIn time. The full epoch date can be calculated by adding this value to the Issued value.
        /// </summary>
        [DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>
        /// The 'refresh_token' which can be used to obtain new access tokens using the same permissions.
        /// </summary>
        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// The principal name is a shortened version of a persons email
        /// or the identity provider's unique reference for identifying the user.
        /// </summary>
        [DataMember(Name = "user_name")]
        public string UserName { get; set; }

        /// <summary>
        /// Refrence identifiying an identity
        /// </summary>
        [DataMember(Name = "user_ref")]
        public string UserRef { get; set; }

        /// <summary>
        /// The date time at which the access token was issued.
        /// </summary>
        [DataMember(Name = ".issued")]
        public DateTime Issued { get; set; }

        /// <summary>
        /// The date time at which the access token expires and can no longer be used.
        /// </summary>
        [DataMember(Name = ".expires")]
        public DateTime Expires { get; set; }
    }
}

using System.Collections.Specialized;
using System.Net.Http;
using System.Runtime.Serialization;
using MiroNor.Common.Annotations;

namespace MiroNor.Authorization.API.Common.Token
{
    /// <summary>
    /// Token request.
    /// </summary>
    [DataContract(Namespace="")]
    public class TokenRequest
    {
        /// <summary>
        /// Each name is used both as the serialized member name and as the form key read in
        /// FromNameValueCollection. Changing one constant therefore changes both wire formats
        /// together.
        /// </summary>
        private const string GrantTypeDataMember = "grant_type";
        private const string UsernameDataMember = "username";
        private const string PasswordDataMember = "password";
        private const string RefreshTokenDataMember = "refresh_token";
        private const string CodeDataMember = "code";

        /// <summary>
        /// Specifies how the client wants to obtain the access token. This should be either 'password' or 'refresh_token'.
        /// </summary>
        /// <value>The type of the grant.</value>
        [DataMember(Name = GrantTypeDataMember)]
        public string GrantType { get; set; }

        /// <summary>
        /// The user.
        /// </summary>
        [DataMember(Name = UsernameDataMember)]
        public string UserName { get; set; }

        /// <summary>
        /// The password.
        /// </summary>
        [DataMember(Name = PasswordDataMember)]
        public string Password { get; set; }

        /// <summary>
        /// The refresh token that the client wants to convert into an access token. Only necessary when GrantType is 'refresh_token'.
        /// </summary>
        [DataMember(Name = RefreshTokenDataMember)]
        public string RefreshToken { get; set; }

        /// <summary>
        /// The signed code.
        /// </summary>
        [DataMember(Name = CodeDataMember)]
        public string Code { get; set; }

        /// <summary>
        /// Helper for creating a TokenRequest from a NameValueCollection
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public static TokenRequest FromNameValueCollection([NotNull]NameValueCollection collection)
        {
            // The NameValueCollection indexer returns null for a missing key, so absent fields
            // stay null. A key sent more than once yields its values joined by commas. A null
            // collection throws despite the annotation.
            return new TokenRequest
            {
                GrantType = collection[GrantTypeDataMember],
                UserName = collection[UsernameDataMember],
                Password = collection[PasswordDataMember],
                RefreshToken = collection[RefreshTokenDataMember],
                Code = collection[CodeDataMember]
            };
        }
    }
}

using System;
using System.Collections.Specialized;
using MiroNor.Common;
using static MiroNor.Common.Reflection.ObjectBuilder;

namespace MiroNor.Authorization.Common
{
    /// <summary>
    /// OAuth user authentication credential.
    /// </summary>
    public sealed class OAuthCredential : IPostParseProcessing
    {
        /// <summary>
        ///The OAuth server to which to initiate the 'grant' flow.
        /// </summary>
        public Uri AuthServer { get; set; }

        /// <summary>
        /// The OAuth 'grant type'.
        /// </summary>
        /// If none is specified, the default is the 'password' grant type.
        public Maybe<string> GrantType { get; set; }

        /// <summary>
        /// The OAuth grant's related user's login username.
        /// </summary>
        /// Required for 'password' grant type.
        public Maybe<string> Username { get; set; }

        /// <summary>
        /// The OAuth grant's related user's login password.
        /// </summary>
        /// Required for 'password' grant type.
        public Maybe<string> Password { get; set; }
        
        /// <summary>
        /// The hashing algorithm applied to the password before it is sent. Only considered when a password is provided.
        /// Available options: None, MD5, SHA1. Defaults to MD5.
        /// </summary>
        public Maybe<string> HashingAlgorithm { get; set; }

        /// <summary>
        /// The OAuth grant's related user's refresh token.
        /// </summary>
        /// Required for 'refresh_token' grant type.
        public Maybe<string> RefreshToken { get; set; }
        
        /// <summary>
        /// The OAuth 'authorization code'.
        /// </summary>
        /// Required for 'authorization_code' grant type.
        public Maybe<string> Code { get; set; }

        /// <summary>
        /// Both the request parameters and the validation use this value, so they agree on the
        /// default.
        /// </summary>
        internal string GrantTypeValue => GrantType.OrElse("password");

        /// <summary>
        /// Builds the token request form. grant_type is always included. Every other field is added
        /// only when set, even if the grant type does not use it.
        /// </summary>
        public NameValueCollection GetOAuthRequestParameters()
        {
            var parameters = new NameValueCollection
            {
                { "grant_type", GrantTypeValue }
            };
            
            if (Username.HasValue)
                parameters.Add("username", Username.Value);
            
            if (Password.HasValue)
            {
                // What goes out is ComputeHash's output. An unset algorithm name is left to
                // Hashing.GetOrDefault to resolve.
                IHashingAlgorithm hashingAlgo = Hashing.GetOrDefault(HashingAlgorithm.GetValueOrDefault());
                parameters.Add("password", hashingAlgo.ComputeHash(Password.Value));
            }

            if (RefreshToken.HasValue)
                parameters.Add("refresh_token", RefreshToken.Value);
            
            if (Code.HasValue)
                parameters.Add("code", Code.Value);

            return parameters;
        }

        /// <summary>
        /// Runs after parsing and checks that the chosen grant type has the fields it requires.
        /// </summary>
        void IPostParseProcessing.OnAfterParse()
        {
            // The comparison ignores case, so "Password" also needs both fields. Unknown grant
            // types pass without any check.
            var lower = GrantTypeValue.ToLower();
            if (lower == "password" &&
                (!Password.HasValue || !Username.HasValue))
            {
                throw new ArgumentException($"The {nameof(Username)} and {nameof(Password)} are mandatory for GrantType password.");
            }

            if (lower == "refresh_token" && !RefreshToken.HasValue)
            {
                throw new ArgumentException($"The {nameof(RefreshToken)} is mandatory for GrantType refresh_token.");
            }

            if (lower == "authorization_code" && !Code.HasValue)
            {
                throw new ArgumentException($"The {nameof(Code)} is mandatory for GrantType authorization_code.");
            }
        }        
    }
}

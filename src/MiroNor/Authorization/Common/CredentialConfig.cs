/*
 * Credential choice for a connection: after parsing, exactly one of Basic, OAuth or BearerToken
 * must be present, otherwise parsing fails.
 */
using System;
using MiroNor.Common;
using static MiroNor.Common.Reflection.ObjectBuilder;

namespace MiroNor.Authorization.Common
{
    public sealed class CredentialConfig : IPostParseProcessing
    {
        public Maybe<BasicCredential> Basic { get; set;}
        
        public Maybe<OAuthCredential> OAuth { get; set; }
        
        public Maybe<string> BearerToken { get; set; }
        
        void IPostParseProcessing.OnAfterParse()
        {
            var credentialTypes = 0;
            if (Basic.HasValue)
                credentialTypes++;
            if (OAuth.HasValue)
                credentialTypes++;
            if (BearerToken.HasValue)
                credentialTypes++;
            
            // Counting covers both errors, so setting Basic and BearerToken gives a count of 2 and
            // throws the "multiple" message.
            if (credentialTypes == 0)
                throw new ArgumentException($"Should provide (exactly) one of {nameof(Basic)}, {nameof(OAuth)} or {nameof(BearerToken)} config, but none were specified.");              
            if (credentialTypes > 1)
                throw new ArgumentException($"Should provide (exactly) one of {nameof(Basic)}, {nameof(OAuth)} or {nameof(BearerToken)} config, but multiple were specified.");
        }
    }
}

/*
 * Writes principal details into Exception.Data as flat entries whose keys start with X-D-, each
 * method returning the same exception so calls can be chained; StampPrincipalInfo runs the user,
 * session, domain and role steps in turn.
 */
using System;
using System.Linq;
using MiroNor.Common.Authorization;

namespace MiroNor.Authorization.Common.Extensions
{
    public static class ExceptionDataExtensions
    {
        public static Exception StampPrincipalInfo(this Exception @this, PrincipalIdentity principal)
        {
            @this.StampUserInfo(principal.GetUserOrPrincipalId(), principal.Name);
            @this.StampSessionInfo(principal);
            
            // Both a null domain and the Domain.Null value skip the domain entries.
            if (principal.Domain != null && principal.Domain != Domain.Null)
                @this.StampDomainInfo(principal.Domain.Huid, principal.Domain.Name);

            @this.StampPrincipalRoles(principal);

            return @this;
        }

        public static Exception StampPrincipalRoles(this Exception @this, PrincipalIdentity principal)
        {
            // Role names are joined with commas, so a principal with no roles gives an empty
            // string; Roles itself must not be null.
            @this.Data["X-D-PrincipalRoles"] = string.Join(",", principal.Roles.Select(r => r.Name));
            return @this;
        }

        public static Exception StampUserInfo(this Exception @this, Guid userId, string userName)
        {
            // Indexer writes replace values from any earlier stamp on the same exception.
            @this.Data["X-D-UserId"] = userId;
            @this.Data["X-D-UserName"] = userName;
            return @this;
        }

        public static Exception StampSessionInfo(this Exception @this, PrincipalIdentity principal)
        {
            @this.Data["X-D-PrincipalId"] = principal.Id;
            @this.Data["X-D-SessionId"] = principal.GetSecurityContextId();
            return @this;
        }

        public static Exception StampDomainInfo(this Exception @this, Guid domainId, string domainName)
        {
            @this.Data["X-D-DomainId"] = domainId;
            @this.Data["X-D-DomainName"] = domainName;
            return @this;
        }
    }
}

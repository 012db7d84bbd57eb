namespace MiroNor.Authorization.Common {
    /// <summary>
    /// An authenticated principal: the principal's details together with its claims identity.
    /// </summary>
    public interface IAuthenticationPrincipal: IPrincipal, System.Security.Principal.IPrincipal {
    }
}

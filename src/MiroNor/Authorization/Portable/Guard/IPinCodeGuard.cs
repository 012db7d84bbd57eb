/*
 * Declares guard kinds and a guard whose deactivation check takes a PIN code.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Policies;

namespace MiroNor.Authorization.Portable.Guard
{
    /// <summary>
    /// Numbering starts at 1, so default(GuardType) matches no named member.
    /// </summary>
    public enum GuardType
    {
        PinCode = 1,
        Authorized = 2
    }

    public interface IPinCodeGuard
    {
        bool CanActivate();
        bool CanDeactivate(string pinCode);
    }
}

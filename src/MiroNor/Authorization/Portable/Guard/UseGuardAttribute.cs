using System;

namespace MiroNor.Authorization.Portable.Guard
{
    /// <summary>
    ///     Defines a guard against a certain request
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class UseGuardAttribute : Attribute
    {
        /// <summary>
        ///     An attribute for an ancestor of WebApiController that will indicate an action guarded with a PIN code.
        /// </summary>
        /// <param name="type">
        ///     The type of Guard you're using.
        /// </param>
        public UseGuardAttribute(GuardType type = GuardType.PinCode)
        {
            // Omitting the argument selects the PIN code guard, so a bare UseGuard marks the class
            // as PIN-protected.
            Type = type;
        }

        /// <summary>
        /// What type of guard was chosen.
        /// </summary>
        public GuardType Type { get; }
    }
}

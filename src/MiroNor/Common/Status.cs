using System;

namespace MiroNor.Common {
    /// <summary>
    /// The status of an item. The lower 16 bits hold the common flags; the bits from 16 on are custom flags
    /// (see <see cref="StatusExtensions.SetCustomFlags"/>).
    /// </summary>
    [Flags]
    public enum Status {
        /// <summary>
        /// No flags set. Enabled and Inactive are independent bits, so an item can be both.
        /// </summary>
        None = 0,

        /// <summary>
        /// The item is enabled.
        /// </summary>
        Enabled = 1,

        /// <summary>
        /// The item is (temporarily) not active, even if enabled.
        /// </summary>
        Inactive = 2
    }
}

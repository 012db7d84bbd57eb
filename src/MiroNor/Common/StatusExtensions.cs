using System;
using System.Reflection;

namespace MiroNor.Common {
    /// <summary>
    /// This class defines extensions bound to Status values.
    /// </summary>
    public static class StatusExtensions {
        /// <summary>
        /// Returns whether the given status value does not contain the Enabled flag.
        /// </summary>
        public static bool IsDisabled(this Status status) => !status.IsEnabled();
        
        /// <summary>
        /// Returns whether the given status value contains the Enabled flag.
        /// </summary>
        public static bool IsEnabled(this Status status) => status.HasFlag(Status.Enabled);
        
        /// <summary>
        /// Returns whether the given status value is enabled but not inactive.
        /// </summary>
        public static bool IsActive(this Status status) => status.HasFlag(Status.Enabled) && !status.HasFlag(Status.Inactive);


        /// <summary>
        /// Returns the given status value with the given custom flags set.
        /// </summary>
        public static Status SetCustomFlags(this Status status, Enum flags) => status | flags.GetFlagsAsCustomStatusFlags();

        /// <summary>
        /// Returns the given status value with the given custom flags cleared.
        /// </summary>
        public static Status ClearCustomFlags(this Status status, Enum flags) => status & ~flags.GetFlagsAsCustomStatusFlags();

        /// <summary>
        /// Returns a value of a given Enum type where each bit represents whether the corresponding
        /// flag in the given status value are set.
        /// </summary>
        public static T GetCustomFlags<T>(this Status status) where T : struct {
            if (!typeof(T).GetTypeInfo().IsEnum) {
                throw new InvalidCastException("Output type should be an System.Enum type.");
            }
            // Custom flags sit in bits 16 and up, so shifting right by 16 moves them back to bit
            // 0. Unboxing the int into T works only when T's underlying type is int. For any other
            // underlying type it throws InvalidCastException.
            return (T) (object) ((int) status >> 16);
        }

        private static Status GetFlagsAsCustomStatusFlags(this Enum flags) {
            // Unboxing to int works only for enums whose underlying type is int. Other underlying
            // types throw InvalidCastException.
            var f = (int) (object) flags;             
            // Custom flags are limited to 15 bits, so after the shift they stay below bit 31 and
            // never set the sign bit. For example, 0x7FFF << 16 gives 0x7FFF0000, while 0x8000 is
            // rejected.
            if (f < 0 || f >= (1 << 15)) {
                throw new ArgumentOutOfRangeException(nameof(flags));
            }
            return (Status) (f << 16);
        }
    }

}

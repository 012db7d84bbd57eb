using System;

namespace MiroNor.Common.Parameters
{
    /// <summary>
    /// How a value is compared with another one. <see cref="IgnoreCase"/> may be combined with any of the others.
    /// </summary>
    [Flags]
    public enum CompareType
    {
        None = 0,
        Equal = 1,
        NotEqual = 1 << 1,
        LessThan = 1 << 2,
        /// <summary>
        /// Combined members share the Equal bit, so a HasFlag(Equal) test is also true for them.
        /// </summary>
        LessThanOrEqual = LessThan | Equal,
        GreaterThan = 1 << 3,
        GreaterThanOrEqual = GreaterThan | Equal,
        StartsWith = 1 << 4,
        StartsWithOrEqual = StartsWith | Equal,
        EndsWith = 1 << 5,
        EndsWithOrEqual = EndsWith | Equal,
        Contains = 1 << 6,
        MatchRegex = 1 << 7,
        IsInList = 1 << 8,
        IsNotInList = 1 << 9,
        InRange = 1 << 10,
        NotInRange = 1 << 11,
        /// <summary>
        /// Bit 16 lies apart from the operator bits 0 to 11, so it can be OR-ed onto any of them.
        /// </summary>
        IgnoreCase = 1 << 16
    }
}

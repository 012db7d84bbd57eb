using System;
using System.Runtime.Serialization;

namespace MiroNor.Common.Event
{
    /// <summary>
    /// How should the pattern match be carried out?
    /// </summary>
    [DataContract(Namespace = "")] [Flags]
    public enum Compare
    {
        /// <summary>
        /// Any matching should be carried out in a case-insensitive fashion. Other characters are unaffected.
        /// </summary>
        [EnumMember] IgnoreCase = 1,
        /// <summary>Matching is successful only if it is equal.</summary>
        [EnumMember] Equal = 2,
        /// <summary>Matching is successful only if it is less.</summary>
        [EnumMember] LessThan = 4,
        /// <summary>Matching is successful only if it is greater.</summary>
        [EnumMember] GreaterThan = 8,
        /// <summary>Matching is successful if the test string begins with the pattern.</summary>
        [EnumMember] StartsWith = 16,
        /// <summary>Matching is successful if the test string ends with the pattern.</summary>
        [EnumMember] EndsWith = 32,
        /// <summary>Matching is successful if the test string contains the pattern.</summary>
        [EnumMember] Contains = 64,
        /// <summary>Matching is successful if the test string satisfies the pattern as a regular expression.</summary>
        [EnumMember] MatchRegex = 128,
        /// <summary>Matching is successful only if it is different.</summary>
        [EnumMember] NotEqual = ~(IgnoreCase | Equal),
        /// <summary>Matching is successful only if it is less or equal.</summary>
        [EnumMember] LessThanOrEqual = LessThan | Equal,
        /// <summary>Matching is successful only if it is greater or equal.</summary>
        [EnumMember] GreaterThanOrEqual = GreaterThan | Equal,
        /// <summary>Matching is successful if the test string begins with the pattern or exactly matches.</summary>
        [EnumMember] StartsWithOrEqual = StartsWith | Equal,
        /// <summary>Matching is successful if the test string ends with the pattern or exactly matches.</summary>
        [EnumMember] EndsWithOrEqual = EndsWith | Equal,
        /// <summary>Matching is successful if the test string contains, begins or ends with the pattern or exactly matches.</summary>
        [EnumMember] ContainsAnywhere = Contains | StartsWith | EndsWith | Equal
    }
}

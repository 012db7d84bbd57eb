/*
 * Compares a possibly null user reference with the signed-in one, ignoring case.
 */
using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Authorization.Portable.Extensions
{
    internal static class UserRefExtensions
    {
        /// <summary>
        /// A null receiver gives false, and "Ab" against "aB" also gives false.
        /// </summary>
        public static bool DiffersFrom([CanBeNull] this string @this, string signedInUserRef)
        {
            return @this != null && !string.Equals(@this, signedInUserRef, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}

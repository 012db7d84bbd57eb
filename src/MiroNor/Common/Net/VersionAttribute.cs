using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net
{

    /// <summary>
    /// Attribute to control the version of exported APIs.
    /// </summary>
    /// <remarks>Versions consist of a major version (e.g., v1, v2, v3, ...) that is required and an optional minor version (e.g., 1.1, 2.1, 3.1 and 1.2, 2.2, 3.2, ...).
    /// Specifying a minor version for a method while no minor version is set on the containing declared type, will be interpreted as a minor version 0 for the containing type.</remarks>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    public sealed class VersionAttribute
        : ApiMetadataAttribute
    {
        /// <summary>
        /// New instance setting the version.
        /// </summary>
        /// <param name="majorVersion"></param>
        /// <param name="minorVersion"></param>
        
        public VersionAttribute(int majorVersion = 1, int minorVersion = 0)
        {
            // Negative numbers throw ArgumentOutOfRangeException; Build and Revision stay
            // undefined, so (2, 1) prints as "2.1".
            Version = new Version(majorVersion, minorVersion);
        }


        /// <summary>
        /// The full version.
        /// </summary>
        public Version Version { get; }

        /// <summary>
        /// Get the version that applies the type declared by TDeclaringType.
        /// </summary>
        /// <typeparam name="TDeclaringType"></typeparam>
        /// <returns>The version set on the type, or null if there is no version set.</returns>
        [CanBeNull]
        public static Version GetValue<TDeclaringType>()
        {
            return GetValue(typeof(TDeclaringType));
        }

        /// <summary>
        /// Get all the versions that apply the type declared by TDeclaringType.
        /// </summary>
        /// <typeparam name="TDeclaringType"></typeparam>
        /// <returns>The versions set on the type.</returns>
        [CanBeNull]
        public static IEnumerable<Version> GetValues<TDeclaringType>()
        {
            return GetValues(typeof(TDeclaringType));
        }

        /// <summary>
        /// Get the version that applies the type declared by TDeclaringType.
        /// </summary>
        /// <returns>The version set on the type, or null if there is no version set.</returns>
        [CanBeNull]
        public static Version GetValue([CanBeNull] Type declaringType)
        {
            // With several attributes this returns the first one reflection yields, not the
            // highest; GetValues returns them all.
            var val = declaringType?.GetCustomAttributes<VersionAttribute>().FirstOrDefault();
            return val?.Version;
        }

        /// <summary>
        /// Get all the versions that apply the type declared by TDeclaringType.
        /// </summary>
        /// <returns>The versions applying to the type, empty if there is no version set.</returns>
        [CanBeNull]
        public static IEnumerable<Version> GetValues([CanBeNull] Type declaringType)
        {
            // As an iterator, this check runs on first enumeration; a null type yields an empty
            // sequence, never null.
            if (declaringType == null) yield break;

            foreach (var attr in declaringType.GetCustomAttributes<VersionAttribute>())
                yield return attr.Version;
        }

        /// <summary>
        /// Get the version that applies the method declared by TDeclaringType.
        /// </summary>
        /// <param name="declaringMethod">The method.</param>
        /// <param name="inherit">Set to true to use the base type method check the method has no version set.</param>
        /// <returns>The version set on the method, or null if there is no version set.</returns>
        [CanBeNull]
        public static Version GetValue([CanBeNull] MethodInfo declaringMethod, bool inherit = false)
        {
            // The method's own versions win, the highest one first.
            var methodVersion = declaringMethod?.GetCustomAttributes<VersionAttribute>().OrderByDescending(va => va.Version).FirstOrDefault();
            if (methodVersion != null) return methodVersion.Version;

            // Otherwise the type's version applies; a null method reaches here and returns null.
            var baseVersion = GetValue(declaringMethod?.DeclaringType);
            if (baseVersion == null) return null;

            // A minor version on the method pairs with the type's major: type 2.0 and minor 3 give
            // 2.3.
            var methodMinVersion = declaringMethod?.GetCustomAttributes<MinorVersionAttribute>().OrderByDescending(va => va.Version).FirstOrDefault();
            if (methodMinVersion != null)
                return new Version(baseVersion.Major, methodMinVersion.Version);

            // Without inherit, a method with no version attribute of its own reports null even on
            // a versioned type.
            return inherit ? baseVersion : null;
        }
    }
}

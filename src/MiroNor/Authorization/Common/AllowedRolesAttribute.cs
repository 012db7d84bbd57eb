using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net;

namespace MiroNor.Authorization.Common
{
    /// <summary>
    /// Marker attribute used to mark methods/classes where access is only permitted by a particular role
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class AllowedRolesAttribute : ApiMetadataAttribute
    {
        public AllowedRolesAttribute()
        { }

        /// <summary>
        /// A null array leaves Roles null, and GetRoles treats that as no roles. Names are joined
        /// with commas, so ("Admin", "Reader") gives "Admin,Reader".
        /// </summary>
        public AllowedRolesAttribute(params string[] roles)
        {
            if (roles != null)
                Roles = string.Join(",", roles);
        }

        public string Roles { get; set; }

        [NotNull]
        public static IEnumerable<AllowedRolesAttribute> For([NotNull] MethodInfo method)
        {
            // The generic GetCustomAttributes extension also returns attributes from overridden
            // base declarations, which matches Inherited = true.
            return method.GetCustomAttributes<AllowedRolesAttribute>();
        }

        /// <summary>
        /// Extracts the <see cref="AllowedRolesAttribute"/> instances from a given <see cref="Type"/>.
        /// </summary>
        [NotNull]
        public static IEnumerable<AllowedRolesAttribute> For([NotNull] Type type)
        {
            return type.GetCustomAttributes<AllowedRolesAttribute>();
        }

        /// <summary>
        /// Extracts the <see cref="AllowedRolesAttribute"/> instances from a given instance.
        /// </summary>
        [NotNull]
        public static IEnumerable<AllowedRolesAttribute> For([CanBeNull] object instance)
        {
            // A null instance yields an empty sequence instead of throwing.
            return instance == null ? Enumerable.Empty<AllowedRolesAttribute>() : For(instance.GetType());
        }

        /// <summary>
        /// Extracts the list of valid roles from one or more <see cref="AllowedRolesAttribute"/> instances.
        /// </summary>
        [CanBeNull]
        public static string[] GetRoles([NotNull] IEnumerable<AllowedRolesAttribute> attributes)
        {
            // Null Roles counts as empty. Entries are split on commas, empty ones are dropped, the
            // rest are trimmed and duplicates removed, so "A, B,,A" gives ["A", "B"].
            var roles = attributes.SelectMany(attr => (attr.Roles ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim())).Distinct().ToArray();
            // Callers get null, not an empty array, when no attribute names a role.
            return roles.Length > 0 ? roles : null;
        }
    }
}

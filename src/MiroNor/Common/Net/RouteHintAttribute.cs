using System;
using System.Linq;
using System.Reflection;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net
{
    /// <summary>
    /// The route (relative path) under which a service contract is exported, e.g. <c>settings</c> for &lt;base&gt;/settings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
    public sealed class RouteHintAttribute : ApiMetadataAttribute
    {
        /// <summary>
        /// New instance setting the route.
        /// </summary>
        public RouteHintAttribute([NotNull] string route)
        {
            // The route is stored as given, with no trimming of slashes.
            Route = route;
        }

        /// <summary>
        /// The route.
        /// </summary>
        [NotNull]
        public string Route { get; }

        /// <summary>
        /// Get the route set on the type TDeclaringType.
        /// </summary>
        /// <returns>The route, or null if there is no route set.</returns>
        [CanBeNull]
        public static string GetValue<TDeclaringType>()
        {
            // Shorthand for the Type overload.
            return GetValue(typeof(TDeclaringType));
        }

        /// <summary>
        /// Get the route set on the declaring type.
        /// </summary>
        /// <returns>The route, or null if there is no route set.</returns>
        [CanBeNull]
        public static string GetValue([CanBeNull] Type declaringType)
        {
            // A null type, or a type without the attribute, gives null. Because the attribute is
            // not inherited, a derived type does not pick up its base type's route.
            return declaringType?.GetCustomAttributes<RouteHintAttribute>().FirstOrDefault()?.Route;
        }
    }
}

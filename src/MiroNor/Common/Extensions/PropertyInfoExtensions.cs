/*
 * Tells whether one property is another or overrides it. It compares the base definitions of their
 * accessors instead of the PropertyInfo objects, which differ with the type they were obtained
 * through.
 */
using System;
using System.Reflection;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Extensions
{
    public static class PropertyInfoExtensions
    {
        /// <summary>
        /// Returns whether <paramref name="property"/> is <paramref name="baseProperty"/> (seen from any type) or overrides it.
        /// </summary>
        [Pure]
        public static bool Overrides([NotNull] this PropertyInfo property, [NotNull] PropertyInfo baseProperty)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            if (baseProperty == null)
                throw new ArgumentNullException(nameof(baseProperty));

            // The getter is used when present and the setter otherwise, so write-only properties
            // are compared too.
            var accessor = property.GetMethod ?? property.SetMethod;
            var baseAccessor = baseProperty.GetMethod ?? baseProperty.SetMethod;
            // With neither accessor there is nothing to trace, so only the name and declaring type
            // are matched.
            if (accessor == null || baseAccessor == null)
                return property.Name == baseProperty.Name && property.DeclaringType == baseProperty.DeclaringType;

            // GetBaseDefinition follows an override back to the first declaration of the virtual
            // accessor.
            var definition = accessor.GetBaseDefinition();
            var baseDefinition = baseAccessor.GetBaseDefinition();
            // Module plus metadata token identifies that declaration whatever type it was
            // reflected from.
            return definition.Module == baseDefinition.Module && definition.MetadataToken == baseDefinition.MetadataToken;
        }
    }
}

/*
 * Reads custom attributes of one type from any reflection object that exposes them, either
 * declared directly or also inherited. The Get pair demands exactly one match and the TryGet pair
 * also allows none. All four build on the two enumerating methods at the end, which filter the
 * untyped attribute array by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MiroNor.Common.Extensions
{
    public static class AttributeExtensions
    {
        /// <summary>
        /// Passed as the inherit argument of GetCustomAttributes.
        /// </summary>
        const bool IncludeInherited = true;
        const bool ExcludeInherited = false;
        
        public static TAttribute Get<TAttribute>(this ICustomAttributeProvider attributeProvider) where TAttribute : Attribute
        {
            return GetAll<TAttribute>(attributeProvider).Single();
        }

        public static TAttribute GetInherited<TAttribute>(this ICustomAttributeProvider attributeProvider) where TAttribute : Attribute
        {
            return GetAllInherited<TAttribute>(attributeProvider).Single();
        }

        /// <summary>
        /// Returns null when nothing matches but throws AmbiguousMatchException on two or more. Get
        /// throws InvalidOperationException from Single in both cases.
        /// </summary>
        public static TAttribute TryGet<TAttribute>(this ICustomAttributeProvider attributeProvider) where TAttribute : Attribute
        {
            return TryGetSingle(GetAll<TAttribute>(attributeProvider));
        }

        public static TAttribute TryGetInherited<TAttribute>(this ICustomAttributeProvider attributeProvider) where TAttribute : Attribute
        {
            return TryGetSingle(GetAllInherited<TAttribute>(attributeProvider));
        }

        static TAttribute TryGetSingle<TAttribute>(IEnumerable<TAttribute> attributes) where TAttribute : Attribute
        {
            var enumerator = attributes.GetEnumerator();

            if (!enumerator.MoveNext())
                return null;

            var result = enumerator.Current;

            // A second element means the match is not unique; any further elements are never read.
            if (enumerator.MoveNext())
                throw new AmbiguousMatchException();

            return result;
        }

        /// <summary>
        /// OfType also keeps attributes derived from TAttribute, so asking for a base attribute
        /// type can return several.
        /// </summary>
        public static IEnumerable<TAttribute> GetAll<TAttribute>(this ICustomAttributeProvider attributeProvider) where TAttribute : Attribute
        {
            return attributeProvider.GetCustomAttributes(ExcludeInherited).OfType<TAttribute>();
        }

        public static IEnumerable<TAttribute> GetAllInherited<TAttribute>(this ICustomAttributeProvider attributeProvider) where TAttribute : Attribute
        {
            return attributeProvider.GetCustomAttributes(IncludeInherited).OfType<TAttribute>();
        }
    }
}

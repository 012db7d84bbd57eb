/*
 * Classifies geometry by runtime type or by string form. A string is predefined if it equals a
 * PredefinedGeometry property name, named if it is one whitespace-free token that is not
 * predefined, and a path if it begins with a letter and digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MiroNor.UI.Common.Drawing
{
    public static class GeometryExtensions
    {
        /// <summary>
        /// Only the start of the string is checked: "M 10,20" matches, while ",M10" does not.
        /// </summary>
        private static readonly Regex PathPatternRegex = new(@"^\s*[a-zA-Z]\s*[0-9]+");
        private static readonly Regex NamePatternRegex = new(@"^\S+$");
        /// <summary>
        /// Collected once by reflection from properties typed PredefinedGeometry; lookups are
        /// case-sensitive.
        /// </summary>
        private static readonly HashSet<string> PredefinedGeometryNames = new(typeof(PredefinedGeometry).GetProperties().Where(p => p.PropertyType == typeof(PredefinedGeometry)).Select(p => p.Name));

        #region IGeometry Extensions

        public static bool IsNamedGeometry(this IGeometry @this)
        {
            return @this is INamedGeometry;
        }

        public static bool IsNamedGeometry(this string @this)
        {
            // The string checks can overlap: "M10" is both a named and a path string.
            return NamePatternRegex.IsMatch(@this) && !PredefinedGeometryNames.Contains(@this);
        }

        public static bool IsPredefinedGeometry(this IGeometry @this)
        {
            return @this is PredefinedGeometry;
        }

        public static bool IsPredefinedGeometry(this string @this)
        {
            return PredefinedGeometryNames.Contains(@this);
        }

        public static bool IsPathGeometry(this IGeometry @this)
        {
            return @this is IPathGeometry;
        }

        public static bool IsPathGeometry(this string @this)
        {
            return PathPatternRegex.IsMatch(@this);
        }

        #endregion
    }
}

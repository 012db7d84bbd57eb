/*
 * Gives every IValueTypeInfo equality, cloning and a validation pattern. It tests which optional
 * interface or subclass the instance has and otherwise falls back to general behaviour.
 */
namespace MiroNor.Common.Parameters
{
    public static class IValueTypeInfoExtensions
    {
        public static bool AreEqual(this IValueTypeInfo @this, object x, object y)
        {
            if (@this is System.Collections.IEqualityComparer equalityComparer)
                return equalityComparer.Equals(x, y);

            return Equals(x, y);
        }

        /// <summary>
        /// Prefers the type info's own cloning, then the value's ICloneable. Otherwise it returns
        /// the same reference, so such values are shared between copies.
        /// </summary>
        public static object Clone(this IValueTypeInfo @this, object source)
        {
            if (@this is ICloneableValueType cloneableValueType)
                return cloneableValueType.Clone(source);

            if (source is System.ICloneable cloneable)
                return cloneable.Clone();

            return source;
        }

        public static string GetValidator(this IValueTypeInfo @this)
        {
            if (@this is ValueTypeInfoString stringTypeInfo)
                return stringTypeInfo.ValidationPattern;
            return string.Empty;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MiroNor.Common.Location;
using MiroNor.Common.Parameters;
using static System.Activator;

namespace MiroNor.Common.Extensions
{
    /// <summary>
    ///     A static class that contains extensions for the <see cref="ValueTypes" /> enumeration.
    /// </summary>
    public static class ValueTypesExtensions
    {
        /// <summary>
        ///     Gets the comparison types available for this value type.
        /// </summary>
        /// <param name="valueType">The value type.</param>
        /// <returns>An enumerable of comparison types.</returns>
        public static IEnumerable<CompareType> GetCompareTypes(this ValueTypes valueType)
        {
            // Type-specific comparisons come first, then Equal and NotEqual are appended for every
            // value type, so even a type with no specific entries still gets those two.
            return GetBaseCompareTypes(valueType).Concat(new List<CompareType>
            { CompareType.Equal, CompareType.NotEqual });
        }

        /// <summary>
        ///     Determines whether a value of the specified type is compatible with the current value type.
        /// </summary>
        /// <param name="sourceValueType">The value type.</param>
        /// <param name="valueType">The type to verify.</param>
        /// <returns><b>true</b> if the type is compatible, otherwise <b>false</b>.</returns>
        public static bool IsCompatible(this ValueTypes sourceValueType, ValueTypes valueType)
        {
            // Not symmetric: Any is accepted only as the argument, so a source of Any is
            // compatible only with Any itself.
            return valueType == ValueTypes.Any || sourceValueType == valueType;
        }

        /// <summary>
        ///     Gets the default value corresponding to this <see cref="ValueTypes" />
        /// </summary>
        /// <param name="type">The value type.</param>
        /// <returns>An default instance representing the current value type.</returns>
        public static object DefaultValue(this ValueTypes type)
        {
            return ValueTypeInfo.For(type).Default;
        }

        /// <summary>
        ///     Gets the default value for a specified <see cref="Type" />.
        /// </summary>
        /// <param name="type">The type for which the default value should be returned.</param>
        /// <returns>A default instance of the type, or <b>null</b> if the type is not supported.</returns>
        public static object DefaultValue(this Type type)
        {
            // Types are compared with ==, so a derived type of any listed type does not match.
            if (type == typeof(string))
            {
                return string.Empty;
            }

            if (type == typeof(Guid))
            {
                return Guid.Empty;
            }

            if (type == typeof(int))
            {
                return 0;
            }

            if (type == typeof(char))
            {
                // The char default is a space, not the null character that default(char) would
                // give.
                return ' ';
            }

            if (type == typeof(byte))
            {
                return (byte)0;
            }

            if (type == typeof(long))
            {
                return 0L;
            }

            if (type == typeof(decimal))
            {
                return 0m;
            }

            if (type == typeof(DateTime))
            {
                // Unlike the other defaults, this one is not fixed: each call returns the current
                // local time, so two defaults never compare equal.
                return DateTime.Now;
            }

            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Zero;
            }

            if (type == typeof(bool))
            {
                return false;
            }

            if (type == typeof(LocationInfo))
            {
                return (LocationInfo)new GeoLocation(0, 0);
            }

            if (type == typeof(XElement))
            {
                // A new element is created on each call, so a caller mutating it does not affect
                // other defaults.
                return new XElement("root");
            }

            // Exact type matches only; nullable forms, subclasses and other numeric types such as
            // double fall through to null.
            return null;
        }

        /// <summary>
        /// Returns only the type-specific comparisons; Equal and NotEqual are added by the caller.
        /// </summary>
        private static IEnumerable<CompareType> GetBaseCompareTypes(ValueTypes valueType)
        {
            switch (valueType)
            {
                // Only these numeric types support InRange and NotInRange.
                case ValueTypes.Integer:
                case ValueTypes.Decimal:
                case ValueTypes.Int32:
                    return new List<CompareType>
                           {
                               CompareType.LessThan,
                               CompareType.LessThanOrEqual,
                               CompareType.GreaterThan,
                               CompareType.GreaterThanOrEqual,
                               CompareType.IsInList,
                               CompareType.IsNotInList,
                               CompareType.InRange,
                               CompareType.NotInRange
                           };
                case ValueTypes.String:
                    return new List<CompareType>
                           {
                               CompareType.StartsWith,
                               CompareType.StartsWithOrEqual,
                               CompareType.EndsWith,
                               CompareType.EndsWithOrEqual,
                               CompareType.Contains,
                               CompareType.MatchRegex,
                               CompareType.IsInList,
                               CompareType.IsNotInList
                           };
                // A Guid has no ordering here, so only list membership applies.
                case ValueTypes.Guid:
                    return new List<CompareType>
                           {
                               CompareType.IsInList,
                               CompareType.IsNotInList
                           };
                // These types are ordered and support lists, but not InRange or NotInRange.
                case ValueTypes.DateTime:
                case ValueTypes.TimeSpan:
                case ValueTypes.Char:
                    return new List<CompareType>
                           {
                               CompareType.GreaterThan,
                               CompareType.GreaterThanOrEqual,
                               CompareType.LessThan,
                               CompareType.LessThanOrEqual,
                               CompareType.IsInList,
                               CompareType.IsNotInList
                           };
                // Unlisted value types get no specific comparisons and end up with only Equal and
                // NotEqual.
                default:
                    return Enumerable.Empty<CompareType>();
            }
        }

        /// <summary>
        ///     Converts a this <see cref="TypedValue" /> to an equivalent <see cref="IObservableValue" /> instance
        /// </summary>
        /// <param name="this">This <see cref="TypedValue" /> instance.</param>
        /// <returns>An instance of <see cref="IObservableValue" /></returns>
        public static IObservableValue AsObservable(this TypedValue @this)
        {
            // The generic argument is the storage type mapped from the declared value type, not
            // the runtime type of Value.
            var storageType = ValueTypeInfo.For(@this.Type).StorageType;
            var type = typeof(ObservableValue<>).MakeGenericType(storageType);
            var instance = CreateInstance(type);
            // The lookup is filtered by the storage type. If no matching property exists, the
            // instance keeps its default value.
            var property = type.GetProperty("Value", storageType);
            // Reflection throws if Value is not assignable to the storage type.
            property?.SetValue(instance, @this.Value);

            return (IObservableValue)instance;
        }

        /// <summary>
        ///     Converts a this <see cref="TypedValue{T}" /> to an equivalent <see cref="IObservableValue{T}" /> instance
        /// </summary>
        /// <param name="this">This <see cref="TypedValue{T}" /> instance.</param>
        /// <returns>An instance of <see cref="IObservableValue" /></returns>
        public static IObservableValue<T> AsObservable<T>(this TypedValue<T> @this)
        {
            // Here the generic argument is the CLR type T itself, with no mapping through
            // ValueTypeInfo.
            var value = (ObservableValue<T>)CreateInstance(typeof(ObservableValue<>).MakeGenericType(typeof(T)));
            value.Value = @this.Value;

            return value;
        }

        /// <summary>
        ///     Gets the <see cref="ValueTypes" /> of the return value of a <see cref="MethodInfo" />.
        /// </summary>
        /// <param name="this">This <see cref="MethodInfo" />.</param>
        /// <returns>An instance of <see cref="ValueTypes" />.</returns>
        public static ValueTypes GetValueType(this MethodInfo @this)
        {
            // An attribute on the return value takes precedence over one on the method. The CLR
            // return type is used only when neither attribute is present.
            var customAttribute = @this.ReturnTypeCustomAttributes.TryGet<NbValueTypeAttribute>() ??
                                  @this.GetCustomAttribute<NbValueTypeAttribute>();

            return customAttribute?.Type ?? ValueTypeInfo.TypeFor(@this.ReturnType);
        }

        /// <summary>
        ///     Gets the <see cref="ValueTypes" /> of an argument of a <see cref="ParameterInfo" />.
        /// </summary>
        /// <param name="this">This <see cref="ParameterInfo" />.</param>
        /// <returns>An instance of <see cref="ValueTypes" />.</returns>
        public static ValueTypes GetValueType(this ParameterInfo @this)
        {
            return @this.GetCustomAttribute<NbValueTypeAttribute>()?.Type ??
                   ValueTypeInfo.TypeFor(@this.ParameterType);
        }

        /// <summary>
        ///     Gets the <see cref="ValueTypes" /> for the return type of the <see cref="PropertyInfo" />.
        /// </summary>
        /// <param name="this">This <see cref="PropertyInfo" />.</param>
        /// <returns>An instance of <see cref="ValueTypes" />.</returns>
        public static ValueTypes GetValueType(this PropertyInfo @this)
        {
            return @this.GetCustomAttribute<NbValueTypeAttribute>()?.Type ??
                   ValueTypeInfo.TypeFor(@this.PropertyType);
        }

        /// <summary>
        ///     Gets the <see cref="ValueTypes" /> of the field's type.
        /// </summary>
        /// <param name="this">This <see cref="FieldInfo" />.</param>
        /// <returns>An instance of <see cref="ValueTypes" />.</returns>
        public static ValueTypes GetValueType(this FieldInfo @this)
        {
            return @this.GetCustomAttribute<NbValueTypeAttribute>()?.Type ??
                   ValueTypeInfo.TypeFor(@this.FieldType);
        }

        /// <summary>
        ///     Gets the <see cref="ValueTypes" /> of a member of a type.
        /// </summary>
        /// <param name="this">This <see cref="MemberInfo" />.</param>
        /// <returns>An instance of <see cref="ValueTypes" />.</returns>
        public static ValueTypes GetValueType(this MemberInfo @this)
        {
            // Constructors, events and nested types match none of these cases and yield Undefined.
            switch (@this)
            {
                case FieldInfo fieldInfo:
                    return fieldInfo.GetValueType();
                case PropertyInfo propertyInfo:
                    return propertyInfo.GetValueType();
                case MethodInfo methodInfo:
                    return methodInfo.GetValueType();
                default:
                    return ValueTypes.Undefined;
            }
        }
    }
}

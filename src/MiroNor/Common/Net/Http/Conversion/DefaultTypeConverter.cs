/*
 * Converts between strings and simple values. SupportsType decides which destination types are
 * accepted, Convert parses a string into such a type, and ConvertBack turns a value into a string
 * array of one element, or none for null. Enums, byte arrays, Guids and TimeSpans get dedicated
 * parsing, while other primitives, DateTime and string go through Convert.ChangeType with the
 * invariant culture, so results never depend on the thread's culture.
 */
using System;
using System.Globalization;

namespace MiroNor.Common.Net.Http.Conversion
{
    internal sealed class DefaultTypeConverter : ITypeConverter
    {
        #region Implementation of ITypeConverter

        /// <inheritdoc />
        public bool SupportsType(Type destinationType) {
            // Nullable types such as int? report TypeCode.Object and fall to the default branch,
            // where none of the checks match, so they are rejected.
            switch (Type.GetTypeCode(destinationType)) {
                case TypeCode.Boolean:
                case TypeCode.Char:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                case TypeCode.DateTime:
                case TypeCode.String:
                    return true;

                default:
                    if (destinationType.IsEnum) {
                        return true;
                    }

                    if (destinationType == typeof(byte[])) {
                        return true;
                    }

                    if (destinationType == typeof(Guid)) {
                        return true;
                    }

                    if (destinationType == typeof(TimeSpan)) {
                        return true;
                    }

                    return false;
            }
        }

        /// <inheritdoc />
        public object Convert(string value, Type destinationType) {
            if (destinationType.IsEnum) {
                // Enum.Parse accepts member names or numeric strings and is case-sensitive, so
                // "read" fails for a member named Read.
                return Enum.Parse(destinationType, value);
            }

            if (destinationType == typeof(byte[])) {
                // Throws FormatException when the string is not valid Base64.
                return System.Convert.FromBase64String(value);
            }

            if (destinationType == typeof(Guid)) {
                return Guid.Parse(value);
            }

            if (destinationType == typeof(TimeSpan)) {
                // Reads the constant format that ConvertBack writes with "c", so "01:30:00"
                // round-trips as one and a half hours.
                return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
            }

            // Covers the remaining types accepted by SupportsType; for example "3.5" becomes a
            // Double of 3.5 under any thread culture, and malformed text throws.
            return System.Convert.ChangeType(value, destinationType, CultureInfo.InvariantCulture);
        }

        /// <inheritdoc />
        public object Convert(string[] values, Type destinationType) => this.Convert(values[0], destinationType);

        /// <inheritdoc />
        public string[] ConvertBack(object value) {
            if (value == null) {
                // A null value yields an empty array, not an array holding one null.
                return new string[0];
            }

            Type valueType = value.GetType();

            var result = new string[1];

            if (valueType.IsEnum) {
                result[0] = Enum.GetName(value.GetType(), value);
            }

            if (valueType == typeof(byte[])) {
                result[0] = System.Convert.ToBase64String((byte[])value);
            }

            if (valueType == typeof(TimeSpan)) {
                result[0] = ((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture);
            }

            // Enum.GetName returns null for a value with no named member, such as a combined flags
            // value, so it also ends up formatted here through IFormattable.
            if (result[0] == null) {
                result[0] = (value as IFormattable)?.ToString(null, CultureInfo.InvariantCulture) ?? value?.ToString();
            }

            return result;
        }

        #endregion
    }
}

/*
 * Evaluates a condition between two values of a ValueTypes type. Both operands are coerced to the
 * type's storage type through its ValueTypeInfo. The CompareType is then dispatched with its
 * IgnoreCase flag removed and applied separately. Equality defers to the type info, ordering to
 * IComparable or to ordinal string comparison, and the text operators work on the
 * invariant-culture text of the raw, uncoerced values. Items turns lists and ranges into
 * sequences, where a string or a non-enumerable counts as one item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Interfaces
{
    /// <summary>
    /// Compares values of a <see cref="ValueTypes"/> as a <see cref="CompareType"/> says:
    /// <c>Compare(type, CompareType.LessThan, value, compareValue)</c> is <c>value &lt; compareValue</c>.
    /// Strings are parsed into the storage type of <c>type</c> first; lists and ranges are given as enumerables
    /// (a range as its lower and upper bound, both included).
    /// </summary>
    public sealed class Comparer
    {
        public static Comparer Default { get; } = new Comparer();

        private Comparer()
        {
        }

        public bool Compare(ValueTypes type, CompareType compareType, object value, object compareValue)
        {
            var ignoreCase = compareType.HasFlag(CompareType.IgnoreCase);
            // Type codes of 65500 and above get no type info, so Coerce leaves their values as
            // they are and AreEqual falls back to object.Equals.
            var info = (int)type < 65500 ? ValueTypeInfo.For(type) : null;
            var left = Coerce(info, value);

            // IgnoreCase is a flag bit; removing it lets LessThan | IgnoreCase reach the LessThan
            // case.
            switch (compareType & ~CompareType.IgnoreCase)
            {
                case CompareType.Equal:
                    return AreEqual(info, left, Coerce(info, compareValue), ignoreCase);
                case CompareType.NotEqual:
                    return !AreEqual(info, left, Coerce(info, compareValue), ignoreCase);
                case CompareType.LessThan:
                    return Order(left, Coerce(info, compareValue), ignoreCase) < 0;
                case CompareType.LessThanOrEqual:
                    return Order(left, Coerce(info, compareValue), ignoreCase) <= 0;
                case CompareType.GreaterThan:
                    return Order(left, Coerce(info, compareValue), ignoreCase) > 0;
                case CompareType.GreaterThanOrEqual:
                    return Order(left, Coerce(info, compareValue), ignoreCase) >= 0;
                // StartsWithOrEqual needs no branch of its own, because a string always starts
                // with itself.
                case CompareType.StartsWith:
                case CompareType.StartsWithOrEqual:
                    return Text(value).StartsWith(Text(compareValue), Comparison(ignoreCase));
                case CompareType.EndsWith:
                case CompareType.EndsWithOrEqual:
                    return Text(value).EndsWith(Text(compareValue), Comparison(ignoreCase));
                case CompareType.Contains:
                    return Text(value).IndexOf(Text(compareValue), Comparison(ignoreCase)) >= 0;
                case CompareType.MatchRegex:
                    return Regex.IsMatch(Text(value), Text(compareValue), ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
                case CompareType.IsInList:
                    // Each list item is coerced on its own, so the strings "1" and "2" can match
                    // the integer 2 when the type parses them.
                    return Items(compareValue).Any(item => AreEqual(info, left, Coerce(info, item), ignoreCase));
                case CompareType.IsNotInList:
                    return !Items(compareValue).Any(item => AreEqual(info, left, Coerce(info, item), ignoreCase));
                case CompareType.InRange:
                    return IsInRange(info, left, compareValue, ignoreCase);
                case CompareType.NotInRange:
                    return !IsInRange(info, left, compareValue, ignoreCase);
                default:
                    throw new ArgumentOutOfRangeException(nameof(compareType), compareType, "Unsupported comparison");
            }
        }

        private static bool AreEqual(IValueTypeInfo info, object x, object y, bool ignoreCase)
        {
            // Null equals only null.
            if (x == null || y == null)
                return x == null && y == null;
            // With IgnoreCase, a string on either side makes both sides compare as text.
            if (ignoreCase && (x is string || y is string))
                return string.Equals(Text(x), Text(y), StringComparison.OrdinalIgnoreCase);
            return info?.AreEqual(x, y) ?? Equals(x, y);
        }

        private static int Order(object x, object y, bool ignoreCase)
        {
            // Null sorts first: Order(null, 5) is -1, Order(5, null) is 1, and two nulls give 0.
            if (x == null || y == null)
                return x == null ? (y == null ? 0 : -1) : 1;
            // A string on either side orders both as text, so an unparsed "10" sorts before "9".
            if (x is string || y is string)
                return string.Compare(Text(x), Text(y), Comparison(ignoreCase));
            if (x is IComparable comparable)
                return comparable.CompareTo(y);
            throw new ArgumentException($"Values of type {x.GetType()} cannot be ordered");
        }

        private static bool IsInRange(IValueTypeInfo info, object value, object range, bool ignoreCase)
        {
            // Exactly two bounds are needed, both included: for bounds 5 and 10, a value of 10 is
            // in range and 11 is not.
            var bounds = Items(range).Select(bound => Coerce(info, bound)).ToList();
            if (bounds.Count != 2)
                throw new ArgumentException("A range needs a lower and an upper bound", nameof(range));
            return Order(value, bounds[0], ignoreCase) >= 0 && Order(value, bounds[1], ignoreCase) <= 0;
        }

        private static object Coerce(IValueTypeInfo info, object value)
        {
            // Nulls, values already of the storage type and values of a type without info pass
            // through unchanged.
            if (value == null || info == null || info.StorageType.IsInstanceOfType(value))
                return value;
            // A string that does not parse stays a string, which makes AreEqual and Order treat it
            // as text.
            if (value is string text)
                return info.TryParse(text, out var parsed) ? parsed : value;
            try
            {
                // Other values, such as a long for an int type, are converted; a failed conversion
                // keeps the original value instead of throwing.
                return Convert.ChangeType(value, info.StorageType, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return value;
            }
        }

        private static IEnumerable<object> Items(object list)
        {
            // A null list has no items, so IsInList gives false and IsNotInList gives true.
            if (list == null)
                return new object[0];
            // A string is enumerable as characters, so it is wrapped as a single item instead.
            if (list is string || !(list is IEnumerable items))
                return new[] { list };
            return items.Cast<object>();
        }

        private static string Text(object value)
        {
            // Non-strings are formatted with the invariant culture, e.g. 1.5 as "1.5" in every
            // thread culture; null becomes the empty string.
            return value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        private static StringComparison Comparison(bool ignoreCase)
        {
            return ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        }
    }
}

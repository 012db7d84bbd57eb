/*
 * Wraps event values so two of them can be compared under a Compare operator by double dispatch.
 * right.DispatchMatches(left, compare) calls the left wrapper's method for the right wrapper's
 * kind: none, null, string, comparable, list or object. Each kind overrides only the pairings it
 * understands; every other pairing falls to the base class, where the two sides count as
 * different. Strings add ordinal, substring and regex tests, comparables compare directly or after
 * conversion, and lists compare element by element, treating a single right value as a one-element
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace MiroNor.Common.Event {
    public abstract class ValueWrapper {
        /// <summary>
        /// Shared instances. New returns Null for a null value but never returns None.
        /// </summary>
        public static readonly NoValueWrapper None = new NoValueWrapper();

        public static readonly NullValueWrapper Null = new NullValueWrapper();

        /// <summary>
        /// Called on the right operand with the left one, and must call back the left wrapper's
        /// method for its own kind.
        /// </summary>
        public abstract bool DispatchMatches(ValueWrapper left, Compare compare);

        /// <summary>
        /// A string is tested first because it is also IComparable and IEnumerable. IComparable
        /// comes before IEnumerable, so a comparable collection is compared as one value.
        /// </summary>
        public static ValueWrapper New(object value) {
            if (value == null) {
                return Null;
            }

            if (value is string str) {
                return new StringValueWrapper(str);
            }

            if (value is IComparable cmp) {
                return new ComparableValueWrapper(cmp);
            }

            if (value is IEnumerable list) {
                return new ListValueWrapper(list);
            }

            return new ObjectValueWrapper(value);
        }

        /// <summary>
        /// Defaults treat the two sides as different, so only an operator carrying NotEqual
        /// matches.
        /// </summary>
        public virtual bool MatchesNone(Compare compare) {
            return compare.HasFlag(Compare.NotEqual);
        }

        public virtual bool MatchesNull(Compare compare) {
            return compare.HasFlag(Compare.NotEqual);
        }

        public virtual bool MatchesString(Compare compare, StringValueWrapper rightWrapper) {
            return compare.HasFlag(Compare.NotEqual);
        }

        public virtual bool MatchesList(Compare compare, ListValueWrapper right) {
            return compare.HasFlag(Compare.NotEqual);
        }

        public virtual bool MatchesComparable(Compare compare, ComparableValueWrapper right) {
            return compare.HasFlag(Compare.NotEqual);
        }

        public virtual bool MatchesObject(Compare compare, ObjectValueWrapper right) {
            return compare.HasFlag(Compare.NotEqual);
        }

        /// <summary>
        /// Left must not be null. When left.Equals(right), only the Equal flag decides, and unequal
        /// values satisfy NotEqual at once. Ordering is otherwise tried through user-defined
        /// operators.
        /// </summary>
        protected bool Matches(object left, Compare compare, object right) {
            if (left.Equals(right)) {
                return compare.HasFlag(Compare.Equal);
            }

            if (compare.HasFlag(Compare.NotEqual)) {
                return true;
            }

            try {
                // Searches public special-name methods with the given name, first on left's type
                // and then on right's type. It prefers one whose last parameter is exactly right's
                // runtime type, then one taking object.
                MethodInfo findOperator(string name) {
                    var methods = left.GetType().GetMethods()
                                      .Where(mi => mi.IsSpecialName && mi.Name == name)
                                      .ToList();

                    var found = methods.FirstOrDefault((mi) => mi.GetParameters().Last().ParameterType == right.GetType()) ??
                                methods.FirstOrDefault((mi) => mi.GetParameters().Last().ParameterType == typeof(object));
                    if (found != null)
                        return found;

                    methods = right.GetType().GetMethods()
                                   .Where(mi => mi.IsSpecialName && mi.Name == name)
                                   .ToList();

                    found = methods.FirstOrDefault((mi) => mi.GetParameters().Last().ParameterType == right.GetType()) ??
                            methods.FirstOrDefault((mi) => mi.GetParameters().Last().ParameterType == typeof(object));
                    return found;
                }

                if (compare.HasFlag(Compare.LessThan)) {
                    var method = findOperator("op_LessThan");
                    // Operators are invoked as (left, right). A missing operator or a false result
                    // falls through to the next flag.
                    if (method != null && (bool)method.Invoke(null, new object[] { left, right })) {
                        return true;
                    }
                }

                if (compare.HasFlag(Compare.GreaterThan)) {
                    var method = findOperator("op_GreaterThan");
                    if (method != null && (bool)method.Invoke(null, new object[] { left, right })) {
                        return true;
                    }
                }
            } catch (Exception) {
            }

            return false;
        }
    }

    public sealed class ObjectValueWrapper : ValueWrapper {
        private readonly object _value;

        internal ObjectValueWrapper(object value) {
            _value = value;
        }

        public object Value { get { return _value; } }

        public override bool DispatchMatches(ValueWrapper left, Compare compare) {
            return left.MatchesObject(compare, this);
        }

        public override bool MatchesObject(Compare compare, ObjectValueWrapper right) {
            return Matches(_value, compare, right._value);
        }
    }

    public sealed class NoValueWrapper : ValueWrapper {
        public override bool DispatchMatches(ValueWrapper left, Compare compare) {
            return left.MatchesNone(compare);
        }

        /// <summary>
        /// None matches None only under an operator carrying the Equal flag.
        /// </summary>
        public override bool MatchesNone(Compare compare) {
            return compare.HasFlag(Compare.Equal);
        }
    }

    public sealed class NullValueWrapper : ValueWrapper {
        public override bool DispatchMatches(ValueWrapper left, Compare compare) {
            return left.MatchesNull(compare);
        }

        /// <summary>
        /// Null matches Null only under an operator carrying the Equal flag.
        /// </summary>
        public override bool MatchesNull(Compare compare) {
            return compare.HasFlag(Compare.Equal);
        }
    }

    public sealed class ComparableValueWrapper : ValueWrapper {

        private readonly IComparable _value;

        public ComparableValueWrapper(IComparable value) {
            if (value == null) {
                throw new ArgumentNullException(nameof(value));
            }

            _value = value;
        }

        public IComparable Value { get { return _value; } }

        public override bool DispatchMatches(ValueWrapper left, Compare compare) {
            return left.MatchesComparable(compare, this);
        }

        public override bool MatchesComparable(Compare compare, ComparableValueWrapper right) {
            return Matches(compare, right._value);
        }

        /// <summary>
        /// Values of the same runtime type use CompareTo, e.g. 3 against 5 gives a negative result,
        /// matched by LessThan. Differing types, such as an int against a long, go through the base
        /// reflective comparison.
        /// </summary>
        private bool Matches(Compare compare, IComparable right) {
            if (_value.GetType() != right.GetType()) {
                return Matches(_value, compare, right);
            }

            var result = _value.CompareTo(right);

            if (result == 0) {
                return compare.HasFlag(Compare.Equal);
            }

            if (compare.HasFlag(Compare.LessThan) && result < 0) {
                return true;
            }

            if (compare.HasFlag(Compare.GreaterThan) && result > 0) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// With the regex flag, unless the operator is plain NotEqual, left's ToString text is
        /// tested against the right string as a pattern. Otherwise the string is converted to
        /// left's type with Convert.ChangeType under the current culture, so 42 against "42"
        /// compares as two ints. A failed conversion gives false whatever the operator.
        /// </summary>
        public override bool MatchesString(Compare compare, StringValueWrapper right) {
            if ((compare.HasFlag(Compare.MatchRegex)) && compare != Compare.NotEqual) {
                return StringValueWrapper.MatchesRegex(_value.ToString(), compare, right);
            }

            try {
                var right_as_t = (IComparable)Convert.ChangeType(right.Value, _value.GetType());

                return Matches(compare, right_as_t);
            } catch {
                return false;
            }
        }

        public override bool MatchesObject(Compare compare, ObjectValueWrapper right) {
            try {
                // Values that are not IConvertible cannot go through Convert.ChangeType, so they
                // never match.
                if (!(right.Value is IConvertible))
                    return false;

                var right_as_t = (IComparable)Convert.ChangeType(right.Value, _value.GetType());

                return Matches(compare, right_as_t);
            } catch {
                return false;
            }
        }
    }

    public sealed class StringValueWrapper : ValueWrapper {
        private readonly string _value;

        /// <summary>
        /// Built only when this wrapper serves as a regex pattern, and then once. An invalid
        /// pattern throws at that first use, not in the constructor.
        /// </summary>
        private readonly Lazy<System.Text.RegularExpressions.Regex> _regex;
        private readonly Lazy<System.Text.RegularExpressions.Regex> _regexIgnoreCase;

        public StringValueWrapper(string value) {
            if (value == null) {
                throw new ArgumentNullException(nameof(value));
            }

            _value = value;
            _regex = new Lazy<System.Text.RegularExpressions.Regex>(() => new System.Text.RegularExpressions.Regex(value));
            _regexIgnoreCase = new Lazy<System.Text.RegularExpressions.Regex>(() => new System.Text.RegularExpressions.Regex(value, System.Text.RegularExpressions.RegexOptions.IgnoreCase));
        }

        public string Value { get { return _value; } }

        public override bool DispatchMatches(ValueWrapper left, Compare compare) {
            return left.MatchesString(compare, this);
        }

        public override bool MatchesString(Compare compare, StringValueWrapper rightWrapper) {
            return Matches(compare, rightWrapper);
        }

        /// <summary>
        /// A comparable on the right is compared as its text, e.g. "42" against 42 uses "42".
        /// </summary>
        public override bool MatchesComparable(Compare compare, ComparableValueWrapper right) {
            return MatchesString(compare, new StringValueWrapper(right.Value?.ToString()));
        }

        /// <summary>
        /// Comparison is ordinal, and case-insensitive with IgnoreCase. Equal strings answer Equal
        /// or NotEqual directly and only then try the regex. Unequal strings satisfy NotEqual, then
        /// LessThan or GreaterThan by order, then the substring tests, then the regex.
        /// </summary>
        private bool Matches(Compare compare, StringValueWrapper rightWrapper) {
            var comparison = compare.HasFlag(Compare.IgnoreCase)
                                 ? StringComparison.OrdinalIgnoreCase
                                 : StringComparison.Ordinal;
            var right = rightWrapper.Value;

            var result = string.Compare(_value, right, comparison);

            if (result == 0) {
                if (compare.HasFlag(Compare.Equal)) {
                    return true;
                }
                if (compare.HasFlag(Compare.NotEqual)) {
                    return false;
                }
                return MatchesRegex(compare, rightWrapper);
            }

            if (compare.HasFlag(Compare.NotEqual)) {
                return true;
            }

            if (result < 0 && compare.HasFlag(Compare.LessThan)) {
                return true;
            }

            if (result > 0 && compare.HasFlag(Compare.GreaterThan)) {
                return true;
            }

            if (MatchesSubstring(compare, right)) {
                return true;
            }

            return MatchesRegex(compare, rightWrapper);
        }

        private bool MatchesSubstring(Compare compare, string right) {
            // Substring tests need the left string to be strictly longer than the right.
            if (_value.Length <= right.Length) {
                return false;
            }

            var comparison = compare.HasFlag(Compare.IgnoreCase)
                                 ? StringComparison.OrdinalIgnoreCase
                                 : StringComparison.Ordinal;

            if (compare.HasFlag(Compare.StartsWith) && _value.StartsWith(right, comparison)) {
                return true;
            }

            if (compare.HasFlag(Compare.EndsWith) && _value.EndsWith(right, comparison)) {
                return true;
            }

            // Contains searches only the interior, index 1 through Length-2, and the match must
            // fit inside it. "abcd" contains "bc" but not "ab" or "cd", which StartsWith and
            // EndsWith cover.
            if (compare.HasFlag(Compare.Contains)) {
                var lastIndex = _value.Length - right.Length - 1;
                if (lastIndex > 0 && _value.IndexOf(right, 1, _value.Length - 2, comparison) != -1) {
                    return true;
                }
            }

            return false;
        }

        private bool MatchesRegex(Compare compare, StringValueWrapper rightWrapper) {
            return MatchesRegex(_value, compare, rightWrapper);
        }

        /// <summary>
        /// Left is the input and the right wrapper's value is the pattern. IsMatch succeeds on a
        /// match anywhere unless the pattern is anchored. ComparableValueWrapper calls this too.
        /// </summary>
        internal static bool MatchesRegex(string left, Compare compare, StringValueWrapper rightWrapper) {
            if (!compare.HasFlag(Compare.MatchRegex)) {
                return false;
            }

            return (compare.HasFlag(Compare.IgnoreCase) ? rightWrapper._regexIgnoreCase.Value : rightWrapper._regex.Value).IsMatch(left);
        }
    }

    public sealed class ListValueWrapper : ValueWrapper {
        private readonly ValueWrapper[] _value;

        public ListValueWrapper(IEnumerable value) {
            if (value == null) {
                throw new ArgumentNullException(nameof(value));
            }

            // Each element is wrapped through New, so nested collections become nested list
            // wrappers and null elements become Null.
            _value = value.Cast<object>().Select(ValueWrapper.New).ToArray();
        }

        public ValueWrapper[] Value { get { return _value; } }

        public override bool DispatchMatches(ValueWrapper left, Compare compare) {
            return left.MatchesList(compare, this);
        }

        public override bool MatchesList(Compare compare, ListValueWrapper right) {
            return MatchesList(compare, right._value);
        }

        /// <summary>
        /// A scalar on the right is compared as a one-element list, e.g. a list holding one null
        /// equals Null.
        /// </summary>
        [DebuggerStepThrough]
        public override bool MatchesNull(Compare compare) {
            return MatchesSingle(compare, Null);
        }

        [DebuggerStepThrough]
        public override bool MatchesString(Compare compare, StringValueWrapper rightWrapper) {
            return MatchesSingle(compare, rightWrapper);
        }

        [DebuggerStepThrough]
        public override bool MatchesComparable(Compare compare, ComparableValueWrapper right) {
            return MatchesSingle(compare, right);
        }

        public override bool MatchesObject(Compare compare, ObjectValueWrapper right) {
            return MatchesSingle(compare, right);
        }

        private bool MatchesSingle(Compare compare, ValueWrapper right) {
            return MatchesList(compare, new[] { right });
        }

        private bool MatchesList(Compare compare, ValueWrapper[] right) {
            // IgnoreCase is taken off the operator and passed only to element equality.
            var ignoreCase = compare & Compare.IgnoreCase;
            compare ^= ignoreCase;
            // Lists of equal length are compared element by element, and the Equal or NotEqual
            // flag decides the result.
            if (_value.Length == right.Length) {
                if (!Contains(0, right, ignoreCase)) {
                    return compare.HasFlag(Compare.NotEqual);
                }

                return compare.HasFlag(Compare.Equal);
            }

            // Different lengths never satisfy exactly Equal and always satisfy exactly NotEqual.
            // For other operators, a left list shorter than the right cannot contain it.
            if (compare == Compare.Equal) {
                return false;
            }

            if (compare == Compare.NotEqual) {
                return true;
            }

            if (_value.Length < right.Length) {
                return false;
            }

            // For left [1, 2, 3, 4], StartsWith matches [1, 2] and EndsWith matches [3, 4].
            // Contains checks only offsets 1 to Length - right.Length - 1, so it finds [2, 3] at
            // offset 1.
            if (compare.HasFlag(Compare.StartsWith) && Contains(0, right, ignoreCase)) {
                return true;
            }

            if (compare.HasFlag(Compare.EndsWith) && Contains(_value.Length - right.Length, right, ignoreCase)) {
                return true;
            }

            if (compare.HasFlag(Compare.Contains)) {
                for (var i = 1; i < (_value.Length - right.Length); i++) {
                    if (Contains(i, right, ignoreCase)) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Element equality uses the same double dispatch under Equal plus any IgnoreCase, so "A"
        /// and "a" match in a case-insensitive comparison.
        /// </summary>
        private bool Contains(int leftStart, ValueWrapper[] right, Compare ignoreCase) {
            for (var i = 0; i < right.Length; i++) {
                if (Equals(_value[leftStart + i], right[i], ignoreCase) == false) {
                    return false;
                }
            }

            return true;
        }

        private static bool Equals(ValueWrapper left, ValueWrapper right, Compare ignoreCase) {
            return right.DispatchMatches(left, Compare.Equal | ignoreCase);
        }
    }
}

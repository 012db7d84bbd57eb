/*
 * Evaluates a binary operator over two child expressions. A child whose value is a Parameter is
 * unwrapped into that parameter's own value and type. The constructor picks one evaluation
 * delegate from the operator and the operand types seen at construction time. The choices are
 * power for integer and decimal, equality, channel-wise color add and subtract, string
 * concatenation and pattern removal, date-time plus or minus a time span, collection union and
 * difference, and otherwise a compiled LINQ binary expression. Value runs that delegate, reading
 * the children's current values on every call, and changes in either child are re-raised as this
 * expression's own.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Parameters;
using MiroNor.Common.Reflection;

#endregion

namespace MiroNor.Common.Scripting.Expressions
{
    /// <summary>
    ///     Expression for arithmetic and string operators
    /// </summary>
    public sealed class OperatorExpression : BinaryExpression
    {
        #region Static and Constants

        /// <summary>
        /// Chosen once in the constructor; unsupported operator and type combinations throw there
        /// rather than at evaluation time.
        /// </summary>
        [NotNull] private readonly Func<object> _executeImpl;
        /// <summary>
        /// Reflected once, on first use of the generic operator path, and shared by every instance.
        /// </summary>
        private static readonly Lazy<MemberInfo> _getLeftUnwrappedValue;
        private static readonly Lazy<MemberInfo> _getRightUnwrappedValue;


        static OperatorExpression()
        {
            _getLeftUnwrappedValue = new Lazy<MemberInfo>(() => typeof(OperatorExpression).GetProperty(nameof(LeftUnwrappedValue),
                                                                                                       BindingFlags.Instance | BindingFlags.NonPublic));

            _getRightUnwrappedValue = new Lazy<MemberInfo>(() => typeof(OperatorExpression).GetProperty(nameof(RightUnwrappedValue),
                                                                                                        BindingFlags.Instance | BindingFlags.NonPublic));
        }

        #endregion

        public OperatorExpression([NotNull] Expression left, [NotNull] Expression right,
                                  ExpressionType expressionType, string expressionInfoName = "")
        {
            ExpressionType = expressionType;
            Left = left;
            Right = right;
            ExpressionInfoName = expressionInfoName;

            // The result type defaults to the left operand type; the equality and generic paths
            // may override it below.
            ValueType = LeftUnwrappedValueType;

            // ReSharper disable once SwitchStatementMissingSomeCases
            switch(ExpressionType)
            {
                case ExpressionType.Power:
                    switch(LeftUnwrappedValueType)
                    {
                        case ValueTypes.Integer:
                            _executeImpl = () => (long)Math.Pow((long)LeftUnwrappedValue, Convert.ToDouble(RightUnwrappedValue));
                            break;

                        case ValueTypes.Int32:
                            _executeImpl = () => (int)Math.Pow((int)LeftUnwrappedValue, Convert.ToDouble(RightUnwrappedValue));
                            break;

                        case ValueTypes.Decimal:
                            // The decimal base goes through double, so the result carries double
                            // precision before being converted back to decimal.
                            _executeImpl = () => (decimal)Math.Pow((double)(decimal)LeftUnwrappedValue, Convert.ToDouble(RightUnwrappedValue));
                            break;

                        default:
                            throw new NotSupportedException("Power operator not supported");
                    }
                    break;

                case ExpressionType.Equal:
                    ValueType = ValueTypes.Boolean;
                    // Null-aware: a null left equals only a null right; otherwise the left value's
                    // Equals decides, so the comparison follows the left operand's type.
                    _executeImpl = () => LeftUnwrappedValue?.Equals(RightUnwrappedValue) ?? (RightUnwrappedValue == null);
                    break;

                default:
                    if(RightUnwrappedValueType == ValueTypes.Color
                       && LeftUnwrappedValueType == ValueTypes.Color)
                    {
                        switch(expressionType)
                        {
                            case ExpressionType.Add:
                                _executeImpl = () =>
                                {
                                    int lv = (int)LeftUnwrappedValue;
                                    int rv = (int)RightUnwrappedValue;
                                    // Colors are packed integers with red, green and blue in bits
                                    // 16, 8 and 0; the top byte of the left color is kept as it
                                    // is.
                                    long a = lv & 0xff000000;

                                    // Each channel is added separately and clamped at 255; for
                                    // example, red 200 plus red 100 gives 255.
                                    int r = Math.Min(255, ((lv >> 16) & 255) + ((rv >> 16) & 255));
                                    int g = Math.Min(255, ((lv >> 8) & 255) + ((rv >> 8) & 255));
                                    int b = Math.Min(255, (lv & 255) + (rv & 255));

                                    return (int)(a + (r << 16) + (g << 8) + b);
                                };
                                break;

                            case ExpressionType.Subtract:
                                _executeImpl = () =>
                                {
                                    int lv = (int)LeftUnwrappedValue;
                                    int rv = (int)RightUnwrappedValue;
                                    long a = lv & 0xff000000;

                                    // Each channel is subtracted separately and clamped at 0; for
                                    // example, green 50 minus green 80 gives 0, and the left top
                                    // byte is kept.
                                    int r = Math.Max(0, ((lv >> 16) & 255) - ((rv >> 16) & 255));
                                    int g = Math.Max(0, ((lv >> 8) & 255) - ((rv >> 8) & 255));
                                    int b = Math.Max(0, (lv & 255) - (rv & 255));

                                    return (int)(a + (r << 16) + (g << 8) + b);
                                };
                                break;

                            default:
                                throw new NotSupportedException("String operator not supported");
                        }
                    }
                    else if(RightUnwrappedValueType == ValueTypes.String
                            && LeftUnwrappedValueType == ValueTypes.String)
                    {
                        switch(expressionType)
                        {
                            case ExpressionType.Add:
                                _executeImpl = () => (string)LeftUnwrappedValue + (string)RightUnwrappedValue;
                                break;
                            case ExpressionType.Subtract:
                                // The right string is used as a regular expression and every match
                                // is removed; for example, "a1b2" minus "[0-9]" gives "ab".
                                _executeImpl = () => Regex.Replace((string)LeftUnwrappedValue, (string)RightUnwrappedValue, "");
                                break;

                            default:
                                throw new NotSupportedException("String operation with this operator not supported");
                        }
                    }
                    else if(LeftUnwrappedValueType == ValueTypes.DateTime
                            && RightUnwrappedValueType == ValueTypes.TimeSpan)
                    {
                        switch(expressionType)
                        {
                            case ExpressionType.Add:
                                // Each evaluation builds a fresh closure over the current values
                                // and calls it at once.
                                _executeImpl = () => DefineDateTimeManipulation(expressionType, (DateTime)LeftUnwrappedValue, (TimeSpan)RightUnwrappedValue)();
                                break;
                            case ExpressionType.Subtract:
                                _executeImpl = () => DefineDateTimeManipulation(expressionType, (DateTime)LeftUnwrappedValue, (TimeSpan)RightUnwrappedValue)();
                                break;

                            default:
                                throw new NotSupportedException("DateTime operation with this operator not supported");
                        }
                    }
                    else if((RightUnwrappedValueType == ValueTypes.Collection)
                           && (LeftUnwrappedValueType == ValueTypes.Collection))
                    {
                        switch(expressionType)
                        {
                            case ExpressionType.Add:
                                _executeImpl = () =>
                                {
                                    if(LeftUnwrappedValue is Collection left)
                                    {
                                        // Item types must match; otherwise the left collection is
                                        // returned unchanged.
                                        if(left?.ItemType != (RightUnwrappedValue as Collection)?.ItemType)
                                        {
                                            return left;
                                        }
                                        // LINQ Union keeps the left order and drops duplicates;
                                        // the result is then rebuilt as a typed collection.
                                        return CreateCollection(left.ItemType, left.Union(RightUnwrappedValue as Collection));
                                    }
                                    // A left value that is not a Collection yields null.
                                    return null;
                                };
                                break;

                            case ExpressionType.Subtract:
                                _executeImpl = () =>
                                {
                                    if(LeftUnwrappedValue is Collection left)
                                    {
                                        if(left?.ItemType != (RightUnwrappedValue as Collection)?.ItemType)
                                        {
                                            return left;
                                        }
                                        // LINQ Except removes the right items and also drops
                                        // duplicates within the left.
                                        return CreateCollection(left.ItemType, left.Except(RightUnwrappedValue as Collection));
                                    }
                                    return null;
                                };
                                break;

                            default:
                                throw new NotSupportedException("Collection operation with this operator not supported");
                        }
                    }
                    else
                    {
                        try
                        {
                            // This is the fallback path. It builds an expression tree that reads
                            // the private unwrapped-value properties on this instance and converts
                            // them to their storage types, so the compiled delegate reads the
                            // current values at each call.
                            var lhs = System.Linq.Expressions.Expression.Convert(
                                System.Linq.Expressions.Expression.MakeMemberAccess(
                                    System.Linq.Expressions.Expression.Constant(this), _getLeftUnwrappedValue.Value),
                                ValueTypeInfo.For(LeftUnwrappedValueType).StorageType);

                            var rhs = System.Linq.Expressions.Expression.Convert(
                                System.Linq.Expressions.Expression.MakeMemberAccess(
                                    System.Linq.Expressions.Expression.Constant(this),
                                    _getRightUnwrappedValue.Value), ValueTypeInfo.For(RightUnwrappedValueType).StorageType);

                            // MakeBinary throws InvalidOperationException when the storage types
                            // define no such operator; the catch below rethrows it with both
                            // operands for context.
                            var expr = System.Linq.Expressions.Expression.MakeBinary(expressionType, lhs, rhs);
                            // Comparisons yield a different type than the left storage type; for
                            // example, int less-than int yields bool, so ValueType becomes the
                            // matching value type.
                            if(expr.Type != ValueTypeInfo.For(Left.ValueType).StorageType)
                            {
                                ValueType = ValueTypeInfo.TypeFor(expr.Type);
                            }

                            _executeImpl = ExpressionCompiler.Compile<object>(expr);
                        }
                        catch(InvalidOperationException ex)
                        {
                            throw new InvalidOperationException($"Unsupported operator! {expressionType} (left:{Left}, right:{Right})", ex);
                        }
                    }
                    break;
            }


            // Both children are subscribed so that a change on either side re-raises this
            // expression's ValueChanged.
            Left.ValueChanged += RaiseValueChanged;
            Right.ValueChanged += RaiseValueChanged;
        }


        /// <summary>
        /// A Parameter child is replaced by its inner value; when that inner value is null, the
        /// Parameter object itself is returned.
        /// </summary>
        private object LeftUnwrappedValue => (Left.Value as Parameters.Parameter)?.Value ?? Left.Value;


        /// <summary>
        /// Returns the Parameter's type when the child's value is a Parameter, else the child's
        /// declared type; it reads the child's value to decide.
        /// </summary>
        private ValueTypes LeftUnwrappedValueType => (Left.Value as Parameters.Parameter)?.Type ?? Left.ValueType;


        private object RightUnwrappedValue => (Right.Value as Parameters.Parameter)?.Value ?? Right.Value;


        private ValueTypes RightUnwrappedValueType => (Right.Value as Parameters.Parameter)?.Type ?? Right.ValueType;


        [NotNull] public override Expression Left { get; }


        [NotNull] public override Expression Right { get; }


        public override ValueTypes ValueType { get; }

        /// <summary>
        /// Rebuilds the elements into a collection of the given item type, adding only elements
        /// whose runtime type equals its storage type. Other elements are skipped, and a storage
        /// type outside this list gives an empty collection.
        /// </summary>
        private Collection CreateCollection(ValueTypes type, IEnumerable<object> elements)
        {
            var storageType = ValueTypeInfo.For(type).StorageType;
            var collection = new Collection(type);

            foreach(var value in elements)
            {
                if(storageType == typeof(Guid))
                {
                    if(value is Guid)
                    {
                        collection.Add((Guid)value);
                    }
                }
                else if(storageType == typeof(string))
                {
                    if(value is string)
                    {
                        collection.Add((string)value);
                    }
                }
                else if(storageType == typeof(bool))
                {
                    if(value is bool)
                    {
                        collection.Add((bool)value);
                    }
                }
                else if(storageType == typeof(int))
                {
                    if(value is int)
                    {
                        collection.Add((int)value);
                    }
                }
                else if(storageType == typeof(decimal))
                {
                    if(value is decimal)
                    {
                        collection.Add((decimal)value);
                    }
                }
                else if(storageType == typeof(long))
                {
                    if(value is long)
                    {
                        collection.Add((long)value);
                    }
                }
                else if(storageType == typeof(DateTime))
                {
                    if(value is DateTime)
                    {
                        collection.Add((DateTime)value);
                    }
                }
                else if(storageType == typeof(TimeSpan))
                {
                    if(value is TimeSpan)
                    {
                        collection.Add((TimeSpan)value);
                    }
                }
                else if(storageType == typeof(XElement))
                {
                    if(value is XElement)
                    {
                        collection.Add((XElement)value);
                    }
                }
                else if(storageType == typeof(byte[]))
                {
                    if(value is byte[])
                    {
                        collection.Add((byte[])value);
                    }
                }
                else if(storageType == typeof(char))
                {
                    if(value is char)
                    {
                        collection.Add((char)value);
                    }
                }
            }
            return collection;
        }

        /// <summary>
        /// Returns a delegate rather than a value; only Add and Subtract are handled.
        /// </summary>
        private Func<object> DefineDateTimeManipulation(ExpressionType expressionType, DateTime leftValue, TimeSpan rightValue)
        {
            switch(expressionType)
            {
                case ExpressionType.Add:
                    return () => leftValue.Add(rightValue);
                case ExpressionType.Subtract:
                    return () => leftValue.Subtract(rightValue);
                default:
                    throw new NotSupportedException("String operator not supported");
            }
        }


        /// <summary>
        ///     Executes the expression and returns the result
        /// </summary>
        [CanBeNull]
        public override object Value => _executeImpl.Invoke();


        /// <summary>
        ///     Indicates the operator type of the expression
        /// </summary>
        public override ExpressionType ExpressionType { get; }
    }
}

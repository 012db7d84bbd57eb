/*
 * Evaluates a unary operator (negate, unary plus, or bitwise or logical not) over another
 * expression's value. The constructor picks one evaluator delegate from the source's storage type
 * and the operator kind, so the type switch happens only once. Each read of Value then just calls
 * that delegate, which reads Source.Value afresh. The result has the same value type as the
 * source, and source changes are passed on through the ValueChanged subscription.
 */
using System;
using System.Linq.Expressions;
using System.Text;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Scripting.Expressions
{
    public sealed class UnaryOperatorExpression : UnaryExpression
    {
        /// <summary>
        /// Chosen once in the constructor; each evaluator boxes its result because Value is
        /// object-typed.
        /// </summary>
        [NotNull]
        private readonly Func<object> _executeImpl;

        public UnaryOperatorExpression(
            [NotNull] Expression source, ExpressionType expressionType, string expressionInfoName = "")
        {
            Source = source;
            ValueType = source.ValueType;
            ExpressionType = expressionType;
            ExpressionInfoName = expressionInfoName;

            // Dispatch is on the storage type rather than the ValueTypes member, so any value type
            // stored as long, for example, uses the long evaluators.
            var storageType = ValueTypeInfo.For(ValueType).StorageType;
            if (storageType == typeof(int))
            {
                switch (ExpressionType)
                {
                    case ExpressionType.Negate:
                        _executeImpl = GetNegateIntValue;
                        break;
                    case ExpressionType.UnaryPlus:
                        _executeImpl = GetUnaryPlusIntValue;
                        break;
                    case ExpressionType.Not:
                        _executeImpl = GetNotIntValue;
                        break;
                    default:
                        // An operator kind with no evaluator for this storage type fails here, at
                        // construction, instead of when the value is read.
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (storageType == typeof(long))
            {
                switch (ExpressionType)
                {
                    case ExpressionType.Negate:
                        _executeImpl = GetNegateLongValue;
                        break;
                    case ExpressionType.UnaryPlus:
                        _executeImpl = GetUnaryPlusLongValue;
                        break;
                    case ExpressionType.Not:
                        _executeImpl = GetNotLongValue;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (storageType == typeof(decimal))
            {
                switch (ExpressionType)
                {
                    case ExpressionType.Negate:
                        _executeImpl = GetNegateDecimalValue;
                        break;
                    case ExpressionType.UnaryPlus:
                        _executeImpl = GetUnaryPlusDecimalValue;
                        break;
                    // Decimal has no bitwise complement, so Not is rejected.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (storageType == typeof(bool))
            {
                switch (ExpressionType)
                {
                    // For bool, Negate and Not both mean logical negation: a source of true yields
                    // false.
                    case ExpressionType.Negate:
                    case ExpressionType.Not:
                        _executeImpl = GetNotBoolValue;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (storageType == typeof(TimeSpan))
            {
                switch (ExpressionType)
                {
                    // TimeSpan supports negation and unary plus but not Not.
                    case ExpressionType.Negate:
                        _executeImpl = GetNegateTimeSpanValue;
                        break;
                    case ExpressionType.UnaryPlus:
                        _executeImpl = GetUnaryPlusTimeSpanValue;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // This expression's value comes entirely from the source, so forwarding source changes
            // keeps its listeners informed.
            Source.ValueChanged += RaiseValueChanged;
        }

        [CanBeNull]
        public override object Value => _executeImpl();
        public override ValueTypes ValueType { get; }
        public override ExpressionType ExpressionType { get; }
        [NotNull]
        public override Expression Source { get; }

        /// <summary>
        /// Each evaluator unboxes Source.Value to the storage type chosen in the constructor; for
        /// example, a boxed int 5 gives -5.
        /// </summary>
        private object GetNegateIntValue() => -(int)Source.Value;
        private object GetNegateTimeSpanValue() => -(TimeSpan)Source.Value;
        private object GetNegateLongValue() => -(long)Source.Value;
        private object GetNegateDecimalValue() => -(decimal)Source.Value;
        private object GetUnaryPlusTimeSpanValue() => +(TimeSpan)Source.Value;
        /// <summary>
        /// Unary plus is the identity for these types, so the value is just unboxed and reboxed.
        /// </summary>
        private object GetUnaryPlusIntValue() => (int)Source.Value;
        private object GetUnaryPlusLongValue() => (long)Source.Value;
        private object GetUnaryPlusDecimalValue() => (decimal)Source.Value;
        /// <summary>
        /// Bitwise complement: an int 5 becomes -6.
        /// </summary>
        private object GetNotIntValue() => ~(int)Source.Value;
        private object GetNotLongValue() => ~(long)Source.Value;
        private object GetNotBoolValue() => !(bool)Source.Value;

        /// <summary>
        /// Renders the operator kind in parentheses, followed by the source's value type rather
        /// than its current value.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();
            result.Append("(");
            result.Append(ExpressionType);
            result.Append(")");
            result.Append(Source.ValueType);
            return result.ToString();
        }
    }
}

/*
 * Wraps two script expressions in a comparison or logical operator that must yield a bool, and
 * compiles that operator once into a delegate which rereads both operands every time Value is
 * read. Change notifications from either operand are forwarded as this expression's own
 * ValueChanged, so observers of the whole tree see updates from its leaves.
 */
using System;
using System.Linq.Expressions;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;
using MiroNor.Common.Reflection;

namespace MiroNor.Common.Scripting.Expressions
{
    /// <summary>
    /// Represents a binary logical operation. 
    /// </summary>
    public sealed class BooleanExpression : BinaryExpression
    {
        /// <summary>
        /// Constructs a new <see cref="BooleanExpression"/> with all required arguments. 
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="expressionType"/> does not return a boolean value.</exception>
        public BooleanExpression([NotNull] Expression left, [NotNull] Expression right, ExpressionType expressionType, string expressionInfoName = "")
        {
            ExpressionType = expressionType;
            Left = left;
            Right = right;
            ExpressionInfoName = expressionInfoName;

            // Each operand is embedded as a constant node whose Value property is read and then
            // cast to the storage type of its declared ValueType, so the operator is bound to
            // typed operands rather than object; MakeBinary throws if no such operator exists for
            // the two types.
            var exrLeft = System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Property(System.Linq.Expressions.Expression.Constant(left), nameof(Expression.Value)), ValueTypeInfo.For(Left.ValueType).StorageType);
            var exrRight = System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Property(System.Linq.Expressions.Expression.Constant(right), nameof(Expression.Value)), ValueTypeInfo.For(Right.ValueType).StorageType);
            var comparison = System.Linq.Expressions.Expression.MakeBinary(expressionType, exrLeft, exrRight);
            // An operator such as Add produces a non-bool node and is rejected here, before
            // anything is compiled or subscribed.
            if (comparison.Type != typeof(bool))
                throw new ArgumentOutOfRangeException(nameof(expressionType), "Operator should result to a boolean value");

            _executeImpl = ExpressionCompiler.Compile<bool>(comparison);
            // Subscribing only after every check has passed means a constructor that throws leaves
            // no handlers attached to the operands.
            Left.ValueChanged += RaiseValueChanged;
            Right.ValueChanged += RaiseValueChanged;
        }

        [CanBeNull]
        public override object Value => _executeImpl();

        public override ValueTypes ValueType => ValueTypes.Boolean;

        public override ExpressionType ExpressionType { get; }

        [NotNull]
        public override Expression Left { get; }

        [NotNull]
        public override Expression Right { get; }

        [NotNull]
        private readonly Func<bool> _executeImpl;
    }
}

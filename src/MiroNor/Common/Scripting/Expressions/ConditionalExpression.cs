using System;
using System.Linq.Expressions;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

using ExpressionType = System.Linq.Expressions.ExpressionType;

namespace MiroNor.Common.Scripting.Expressions
{
    /// <summary>
    /// Represents a ternary if-statement. 
    /// </summary>
	public sealed class ConditionalExpression : Expression
	{
        /// <summary>
        /// Constructs the instance. 
        /// </summary>
		public ConditionalExpression([NotNull] Expression condition, [NotNull] Expression whenTrue, [NotNull] Expression whenFalse)
        {
            // Both checks run before anything is assigned or subscribed, so a rejected expression
            // leaves no handlers on its children.
            if (condition.ValueType != ValueTypes.Boolean)
                throw new ArgumentException($"condition expression result must be a boolean, but is {condition.ValueType}", nameof(condition));
            if (whenTrue.ValueType != whenFalse.ValueType)
                throw new ArgumentException($"whenFalse expression must have same result type as whenTrue expression, but whenTrue has {whenTrue.ValueType}, while whenFalse has {whenFalse.ValueType}", nameof(whenFalse));
			// ValueType is taken from WhenTrue later; the equality check above keeps that valid
			// for both branches.
			Condition = condition;
            WhenTrue = whenTrue;
            WhenFalse = whenFalse;
            // A condition change always raises, even if the selected branch yields the same value.
            Condition.ValueChanged += RaiseValueChanged;
            // Changes in the branch that is not selected are filtered out. WhenTrue only raises
            // while the condition holds, and WhenFalse only while it does not.
            WhenTrue.ValueChanged += _ =>
                                     {
                                         if (ConditionIsTrue)
                                             RaiseValueChanged();
                                     };
            WhenFalse.ValueChanged += _ =>
                                      {
                                          if (!ConditionIsTrue)
                                              RaiseValueChanged();
                                      };
        }

        /// <summary>
        /// <c>true</c> if <see cref="Condition"/> returns a <c>true</c> value, otherwise <c>false</c>. 
        /// </summary>
		public bool ConditionIsTrue => Condition.Value as bool? ?? false;

        /// <summary>
        /// Only the selected branch is evaluated. A null or non-boolean condition value counts as
        /// false.
        /// </summary>
        public override object Value => ConditionIsTrue ? WhenTrue.Value : WhenFalse.Value;

        public override ValueTypes ValueType => WhenTrue.ValueType;

        public override ExpressionType ExpressionType => ExpressionType.Conditional;

        /// <summary>
        /// Condition to determine the result. Must be a boolean expression.
        /// </summary>
        [NotNull]
		public Expression Condition { get; }

        /// <summary>
        /// The expression result whenever <see cref="Condition"/> returns <c>true</c>. 
        /// </summary>
        [NotNull]
        public Expression WhenTrue { get; }

        /// <summary>
        /// The expression result whenever <see cref="Condition"/> returns <c>false</c>. 
        /// </summary>
        [NotNull]
        public Expression WhenFalse { get; }
    }
}

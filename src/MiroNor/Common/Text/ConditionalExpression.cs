/*
 * Turns a test and two branches into an Expression.Condition in which each branch appends to the
 * result expression passed to ReduceAndAppend. Branches that are TextExpressions recurse through
 * their own ReduceAndAppend, and any other branch is reduced when possible and then passed to
 * MakeStringBuilderAppend.
 */
namespace MiroNor.Common.Text
{
    using System.Linq.Expressions;

    internal sealed class ConditionalExpression : TextExpression
    {
        private readonly Expression _condition;
        private readonly Expression _whenTrue;
        private readonly Expression _whenFalse;

        internal ConditionalExpression(Expression condition, Expression whenTrue, Expression whenFalse)
        {
            _condition = condition;
            _whenTrue = whenTrue;
            _whenFalse = whenFalse;
        }

        internal override Expression ReduceAndAppend(Expression result)
        {
            // Only the test is reduced here, not appended, because it chooses a branch rather than
            // producing text.
            var condition = _condition.CanReduce ? _condition.Reduce() : _condition;

            var whenTrue = _whenTrue;
            var whenFalse = _whenFalse;

            // A nested TextExpression, such as another conditional, reduces against the same
            // result, so its output lands in the same target.
            if (_whenTrue is TextExpression whenTrueExpression)
            {
                whenTrue = whenTrueExpression.ReduceAndAppend(result);
            }
            else
            {
                whenTrue = MakeStringBuilderAppend(result, whenTrue.CanReduce ? whenTrue.Reduce() : whenTrue);
            }

            if (_whenFalse is TextExpression whenFalseExpression)
            {
                whenFalse = whenFalseExpression.ReduceAndAppend(result);
            }
            else
            {
                whenFalse = MakeStringBuilderAppend(result, whenFalse.CanReduce ? whenFalse.Reduce() : whenFalse);
            }

            return Expression.Condition(condition, whenTrue, whenFalse);
        }
    }
}

/*
 * Appends a fixed string, captured at construction, to the StringBuilder expression as a constant.
 */
namespace MiroNor.Common.Text
{
    using System.Linq.Expressions;

    internal sealed class LiteralExpression : TextExpression
    {
        private readonly string _text;

        internal LiteralExpression(string text)
        {
            _text = text;
        }

        internal override Expression ReduceAndAppend(Expression result)
        {
            return MakeStringBuilderAppend(result, Expression.Constant(_text));
        }
    }
}

/*
 * Abstract base for single-operand expressions, exposing the operand as Source plus a descriptive
 * name defaulting to empty.
 */
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Scripting.Expressions
{
    public abstract class UnaryExpression : Expression, IUnaryExpression
    {
        [NotNull]
        public abstract Expression Source { get; }

        public string ExpressionInfoName { get; protected set; } = "";

        protected UnaryExpression() { }
    }
}

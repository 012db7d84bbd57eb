using System.Linq.Expressions;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Scripting.Expressions
{
    /// <summary>
    /// Base-class of all binary expressions. 
    /// </summary>
    public abstract class BinaryExpression : Expression, IBinaryExpression
    {
        /// <summary>
        /// Left-hand side of the operation. 
        /// </summary>
        [NotNull]
        public abstract Expression Left { get; }

        /// <summary>
        /// Right-hand side of the operation. 
        /// </summary>
        [NotNull]
        public abstract Expression Right { get; }

        /// <summary>
        /// Returns a string-representation of the expression.
        /// </summary>
        public override string ToString()
        {
            // Only the operand value types and the operator are shown, in the form "(" left type
            // "(" operator ")" right type ")". Value is never read, so building this text does not
            // evaluate either operand.
            var builder = new System.Text.StringBuilder();
            builder.Append('(');
            builder.Append(Left.ValueType);
            builder.Append('(');
            builder.Append(ExpressionType);
            builder.Append(')');
            builder.Append(Right.ValueType);
            builder.Append(')');
            return builder.ToString();
        }

        /// <summary>
        /// Name of operation, if any. 
        /// Useful for displaying the operation to the end-user. 
        /// </summary>
        public string ExpressionInfoName { get; protected set; } = "";
    }
}

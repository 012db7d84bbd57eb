using System.Collections.Generic;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Scripting.Expressions
{
    /// <summary>
    /// An expression that computes a typed value. 
    /// </summary>
    public interface IExpression
    {
        /// <summary>
        /// The type of the result. 
        /// </summary>
        ValueTypes ValueType { get; }

        /// <summary>
        /// The computation result. May be <c>null</c>. 
        /// </summary>
        [CanBeNull]
        object Value { get; }
    }

    /// <summary>
    /// An expression computed from one source expression. 
    /// </summary>
    public interface IUnaryExpression : IExpression
    {
        /// <summary>
        /// Never null; this expression's value is derived from it.
        /// </summary>
        [NotNull]
        Expression Source { get; }
    }

    /// <summary>
    /// An expression computed from a left and a right expression. 
    /// </summary>
    public interface IBinaryExpression : IExpression
    {
        /// <summary>
        /// Never null, like Right; both operands are required.
        /// </summary>
        [NotNull]
        Expression Left { get; }

        [NotNull]
        Expression Right { get; }
    }

    /// <summary>
    /// An expression that takes further argument expressions. 
    /// </summary>
    public interface IParameterizedExpression : IExpression
    {
        /// <summary>
        /// Never null, even when the expression takes no further arguments.
        /// </summary>
        [NotNull]
        IEnumerable<Expression> Parameters { get; }
    }
}

/*
 * Represents a method call on the value of a source expression, where the call itself is a
 * delegate that receives the source value and the argument values. Nothing is cached: each read of
 * Value evaluates the source and every argument again and then invokes the delegate. Changes of
 * the source or of any argument are forwarded through RaiseValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Scripting.Expressions
{
    public sealed class InstanceFunctionExpression : UnaryExpression, IParameterizedExpression
    {
        [NotNull]
        private readonly Func<object, object[], object> _functionImpl;

        public InstanceFunctionExpression([NotNull]Expression source, [NotNull] IEnumerable<Expression> parameters,[NotNull] Func<object,object[],object> functionImpl,ValueTypes resultType, string expressionInfoName = "")
        {
            Source = source;
            ValueType = resultType;
            ExpressionInfoName = expressionInfoName;
            _functionImpl = functionImpl;
            Parameters = parameters.ToArray();
            Source.ValueChanged+= RaiseValueChanged;
            Parameters.ForEach(x => x.ValueChanged += RaiseValueChanged);
        }

        /// <summary>
        /// The arguments are evaluated in their stored order into a new array on each read.
        /// </summary>
        [CanBeNull]
        public override object Value=> _functionImpl(Source.Value, Parameters.Select(a=>a.Value).ToArray());

        public override ValueTypes ValueType { get; }
        public override System.Linq.Expressions.ExpressionType ExpressionType => System.Linq.Expressions.ExpressionType.Call;

        [NotNull]
        public override Expression Source { get; }

        [NotNull]
        public IEnumerable<Expression> Parameters { get; }

        /// <summary>
        /// Prints the value type of the source rather than its value, then the name and the
        /// arguments, each argument with a trailing comma.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(Source.ValueType);
            sb.Append('.');
            sb.Append(ExpressionInfoName); 
            sb.Append('(');
            foreach (var p in Parameters)
            {
                sb.Append(p);
                sb.Append(",");
            }
            sb.Append(')');
            return sb.ToString();
        }
    }
}

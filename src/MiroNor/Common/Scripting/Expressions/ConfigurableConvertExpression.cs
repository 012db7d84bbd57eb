/*
 * Converts one source expression, together with any number of extra parameter expressions, through
 * a caller-supplied delegate whose result is declared to have the given ValueType. Nothing is
 * cached: each read of Value reads the source and every parameter afresh and passes them to the
 * delegate, and a change in any of them raises this expression's ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Scripting.Expressions
{
    /// <summary>
    /// Special expression type allowing a delegate to be used for type conversion.
    /// </summary>
    public sealed class ConfigurableConvertExpression : UnaryExpression, IParameterizedExpression
    {
        public ConfigurableConvertExpression([NotNull] Expression source, [NotNull] IEnumerable<Expression> parameters, [NotNull] Func<object, object[], object> convertImpl, [NotNull] ValueTypes resultType, string expressionInfoName = "")
        {
            ValueType = resultType;
            Source = source;
            ExpressionInfoName = expressionInfoName;
            _convertImpl = convertImpl;
            // The parameter sequence is copied to an array so that subscription, evaluation and
            // printing all work on the same fixed set, even if the caller's sequence is lazy or
            // changes later.
            Parameters = parameters.ToArray();
            Source.ValueChanged += RaiseValueChanged;
            Parameters.ForEach(x => x.ValueChanged += RaiseValueChanged);
        }

        [CanBeNull]
        public override object Value => _convertImpl(Source.Value, Parameters.Select(p => p.Value).ToArray());

        public override ExpressionType ExpressionType => ExpressionType.Convert;

        public override ValueTypes ValueType { get; }

        [NotNull]
        public override Expression Source { get; }

        /// <summary>
        /// Parameters this configured conversion relies on.
        /// </summary>
        [NotNull]
        public IEnumerable<Expression> Parameters { get; }

        /// <summary>
        /// Renders the source's value type, a dot and the info name, then each parameter's own
        /// string followed by a comma inside parentheses.
        /// </summary>
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append(Source.ValueType);
            builder.Append('.');
            builder.Append(ExpressionInfoName);
            builder.Append('(');
            foreach (var p in Parameters)
            {
                builder.Append(p);
                builder.Append(",");
            }
            builder.Append(')');
            return builder.ToString();
        }

        [NotNull]
        private readonly Func<object, object[], object> _convertImpl;
    }
}

using System;
using System.Linq.Expressions;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Scripting.Expressions
{
    /// <summary>
    /// Reusable expression type that converts the expression result using an arbitrary delegate.
    /// </summary>
    public class ConvertExpression : UnaryExpression
    {
        /// <summary>
        /// Constructs the instance. 
        /// </summary>
        /// <param name="source">Source expression.</param>
        /// <param name="converter">Instance method performing the Value-conversion.</param>
        /// <param name="resultType">Type of the conversion result.</param>
        /// <param name="expressionInfoName">A descriptive name of the conversion for displaying purposes.</param>
        public ConvertExpression([NotNull] Expression source, [NotNull] Func<object, object> converter, ValueTypes resultType, string expressionInfoName = "")
        {
            // resultType is not compared with what the converter returns. Value yields the
            // delegate result as is.
            ValueType = resultType;
            Source = source;
            ExpressionInfoName = expressionInfoName;
            _converter = converter;
            // Source is read through the property inside the constructor. Sealing it below
            // guarantees the handler is attached to the same instance that was assigned.
            Source.ValueChanged += RaiseValueChanged;
        }

        /// <summary>
        /// The converter runs on every read; nothing is cached.
        /// </summary>
        [CanBeNull]
        public override object Value => _converter(Source.Value);

        public override ValueTypes ValueType { get; }

        public override ExpressionType ExpressionType => ExpressionType.Convert;

        /// <summary>
        /// Sealed so that a derived class cannot make the property return something other than the
        /// expression subscribed to in the constructor.
        /// </summary>
        [NotNull]
        public sealed override Expression Source { get; }

        /// <summary>
        /// The format is name "(" source type ")"; the source value is not evaluated.
        /// </summary>
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append(ExpressionInfoName);
            builder.Append('(');
            builder.Append(Source.ValueType);
            builder.Append(')');
            return builder.ToString();
        }

        [NotNull]
        private readonly Func<object, object> _converter;
    }
}

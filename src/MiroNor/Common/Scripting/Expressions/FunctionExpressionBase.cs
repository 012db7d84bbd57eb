/*
 * Holds the shared state of function-call expressions: the result value type, the argument
 * expressions and a display name. The constructors and Initialize all end by subscribing
 * RaiseValueChanged to each argument's ValueChanged, so a change in any argument is reported as a
 * change of the call itself. After that, an argument can be rebound by position or by name when it
 * is a ParameterExpression.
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
    public abstract class FunctionExpressionBase : Expression, IParameterizedExpression
    {
        private ValueTypes _valueType;
        private Expression[] _parameters;
        /// <summary>
        /// This constructor leaves _parameters null. A derived type has to call Initialize before
        /// Parameters, ToString or TrySetParameter are used.
        /// </summary>
        protected internal FunctionExpressionBase()
        {
        }

        /// <summary>
        /// The copy gets a new array, but it holds the same argument expressions, so both the copy
        /// and the source listen to the same argument events.
        /// </summary>
        protected internal FunctionExpressionBase(FunctionExpressionBase source)
        {
            _valueType = source._valueType;
            ExpressionInfoName = source.ExpressionInfoName;
            _parameters = source.Parameters.ToArray();
            Parameters.ForEach(x => x.ValueChanged += RaiseValueChanged);
        }
        /// <summary>
        /// The lambda's parameters become the function's arguments. ExpressionInfoName is not set
        /// on this path and stays null, which ToString prints as nothing.
        /// </summary>
        protected internal FunctionExpressionBase(LambdaExpression source)
        {
            _valueType = source.ValueType;
            _parameters = source.Parameters.ToArray<Expression>();
            Parameters.ForEach(x => x.ValueChanged += RaiseValueChanged);
        } 
        protected void Initialize([NotNull]IEnumerable<Expression> parameters, [NotNull] ValueTypes resultType, string expressionInfoName = "")
        {
            _valueType = resultType;
            ExpressionInfoName = expressionInfoName;
            _parameters = parameters.ToArray();
            Parameters.ForEach(x=>x.ValueChanged+=RaiseValueChanged);
        }
        public override ValueTypes ValueType => _valueType;
        public override System.Linq.Expressions.ExpressionType ExpressionType => System.Linq.Expressions.ExpressionType.Call;

        [NotNull]
        public IEnumerable<Expression> Parameters => _parameters;

        public string ExpressionInfoName { get; private set; }

        /// <summary>
        /// Each argument is followed by a comma. A function named Max with two arguments prints as
        /// Max(x,y,), where x and y are the arguments' own ToString text.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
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

        /// <summary>
        /// Returns false instead of throwing when the index is past the end, when the argument at
        /// that position is not a ParameterExpression, or when its setter throws.
        /// </summary>
        public bool TrySetParameter(int index, object value)
        {
            if (index >= _parameters.Length)
            {
                return false;
            }

            if (!(_parameters[index] is ParameterExpression expression))
            {
                return false;
            }

            try
            {
                expression.ParameterValue = value;
            }
            catch 
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the first ParameterExpression with a matching name is tried. If its setter throws,
        /// the method returns false without looking at later arguments of the same name.
        /// </summary>
        public bool TrySetParameter(string name, object value)
        {
            foreach (var e in _parameters)
            {
                if (e is ParameterExpression expression && expression.ParameterName == name)
                {
                    try
                    {
                        expression.ParameterValue = value;
                    }
                    catch
                    {
                        return false;
                    }

                    return true;
                }
            }
            return false;
        }
    }
}

/*
 * Wraps one expression as a callable unit whose inputs are ParameterExpression objects. The
 * parameters are either collected from the expression tree by CollectParametersVisitor or supplied
 * by the caller, and their list order fixes the argument positions. CreateDelegate turns the
 * lambda into an object-typed Func with up to four arguments. Each call writes the arguments into
 * the parameters and then reads the wrapped expression's Value, so the parameters act as state
 * shared between calls. CreateFunction hands the lambda to the typed FunctionExpression wrappers,
 * and the explicit conversions unwrap the inner expression.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Scripting.Expressions
{
    public class LambdaExpression : Expression, IEnumerable<ParameterExpression>, IParameterizedExpression
    {
        private readonly List<ParameterExpression> _parameters;
        /// <summary>
        /// Only this constructor subscribes to parameter changes itself. After any other
        /// constructor, TrackParameterChanges has to be called before parameter changes raise
        /// ValueChanged on the lambda.
        /// </summary>
        public LambdaExpression([NotNull] Expression expression)
        {
           Expression = expression;
           var visitor = new CollectParametersVisitor();
           visitor.Visit(expression);
           _parameters = visitor.Parameters.ToList();
           TrackParameterChanges();
        }

        /// <summary>
        /// A null sequence gives an empty parameter list, which CreateDelegate turns into a
        /// Func&lt;object&gt;.
        /// </summary>
        public LambdaExpression([NotNull] Expression expression, IEnumerable<ParameterExpression> parameters)
        {
            Expression = expression;
            _parameters = (parameters ?? Enumerable.Empty<ParameterExpression>()).ToList();
        }
        public LambdaExpression([NotNull] Expression expression, params ParameterExpression[] parameters)
        {
            Expression = expression;
            _parameters = parameters?.ToList()??new List<ParameterExpression>();
        } 
        /// <summary>
        /// Each pair becomes a new ParameterExpression built from its value and its key, in the
        /// order of the sequence.
        /// </summary>
        public LambdaExpression([NotNull] Expression expression, IEnumerable<KeyValuePair<string,IObservableValue>> parameters)
        {
            Expression = expression;
            _parameters = parameters == null ? new List<ParameterExpression>() : new List<ParameterExpression>(parameters.Select(kvp => new ParameterExpression(kvp.Value, kvp.Key)));
        }

        /// <summary>
        /// Each call adds another subscription per parameter, so calling it twice makes every
        /// parameter change raise ValueChanged twice.
        /// </summary>
        public void TrackParameterChanges()
        {
            _parameters.ForEach(pe => pe.ValueChanged += RaiseValueChanged);
        }

        /// <summary>
        /// Chooses the delegate shape from the parameter count. For example, two parameters give a
        /// Func&lt;object,object,object&gt; bound to the two-argument InternalInvokeImpl, and more
        /// than four parameters throw NotSupportedException.
        /// </summary>
        internal Delegate CreateDelegate()
        {
            switch (_parameters.Count)
            {
                case 0:
                    return new Func<object>(InternalInvokeImpl);
                case 1:
                    return new Func<object, object>(InternalInvokeImpl);
                case 2:
                    return new Func<object, object, object>(InternalInvokeImpl);
                case 3:
                    return new Func<object, object, object, object>(InternalInvokeImpl);
                case 4:
                    return new Func<object, object, object, object, object>(InternalInvokeImpl);
                default:
                    throw new NotSupportedException("Currently only lambda's with up to 4 arguments can be converted to a delegate");
            }
        }
        private object InternalInvokeImpl()
        {
            return Value;
        }

        /// <summary>
        /// Arguments map to parameters by list position. The values stay set after the call, so a
        /// later read of Value sees the last arguments, and concurrent calls write to the same
        /// parameter objects.
        /// </summary>
        private object InternalInvokeImpl(object arg1)
        {
            _parameters[0].ParameterValue = arg1;
            return Value;
        }
        private object InternalInvokeImpl(object arg1,object arg2)
        {
            _parameters[0].ParameterValue = arg1;
            _parameters[1].ParameterValue = arg2;
            return Value;
        }

        private object InternalInvokeImpl(object arg1, object arg2, object arg3)
        {
            _parameters[0].ParameterValue = arg1;
            _parameters[1].ParameterValue = arg2;
            _parameters[2].ParameterValue = arg3;
            return Value;
        }

        private object InternalInvokeImpl(object arg1, object arg2, object arg3, object arg4)
        {
            _parameters[0].ParameterValue = arg1;
            _parameters[1].ParameterValue = arg2;
            _parameters[2].ParameterValue = arg3;
            _parameters[3].ParameterValue = arg4;
            return Value;
        }

        /// <summary>
        /// The returned function takes this lambda's value type and shares its parameter objects as
        /// its own arguments.
        /// </summary>
        public FunctionExpression<TRet> CreateFunction<TRet>()
        {
            return new FunctionExpression<TRet>(this);
        }
        public FunctionExpression<T1,TRet> CreateFunction<T1, TRet>(params string[] mappings)
        {
            return new FunctionExpression<T1,TRet>(this);
        }
        public FunctionExpression<T1,T2,TRet> CreateFunction<T1, T2, TRet>(params string[] mappings)
        {
            return new FunctionExpression<T1,T2,TRet>(this);
        }
        public FunctionExpression<T1, T2, T3, TRet> CreateFunction<T1, T2, T3, TRet>(params string[] mappings)
        {
            return new FunctionExpression<T1, T2, T3, TRet>(this);
        }
        public FunctionExpression<T1, T2, T3, T4, TRet> CreateFunction<T1, T2, T3, T4, TRet>(params string[] mappings)
        {
            return new FunctionExpression<T1, T2, T3, T4, TRet>(this);
        }

        /// <summary>
        /// Each conversion yields the inner expression when it is of the requested type and null
        /// when it is some other type.
        /// </summary>
        public static explicit operator BinaryExpression(LambdaExpression lambda)=> lambda.Expression as BinaryExpression;
        public static explicit operator BooleanExpression(LambdaExpression lambda)=> lambda.Expression as BooleanExpression;
        public static explicit operator ConfigurableConvertExpression(LambdaExpression lambda)=> lambda.Expression as ConfigurableConvertExpression;
        public static explicit operator ConvertExpression(LambdaExpression lambda)=> lambda.Expression as ConvertExpression;
        public static explicit operator FunctionExpression(LambdaExpression lambda)=> lambda.Expression as FunctionExpression;
        public static explicit operator InstanceFunctionExpression(LambdaExpression lambda)=> lambda.Expression as InstanceFunctionExpression;
        public static explicit operator LiteralExpression(LambdaExpression lambda)=> lambda.Expression as LiteralExpression;
        public static explicit operator OperatorExpression(LambdaExpression lambda)=> lambda.Expression as OperatorExpression;
        public static explicit operator ParameterExpression(LambdaExpression lambda)=> lambda.Expression as ParameterExpression;
        public static explicit operator UnaryExpression(LambdaExpression lambda)=> lambda.Expression as UnaryExpression;
        public static explicit operator UnaryOperatorExpression(LambdaExpression lambda)=> lambda.Expression as UnaryOperatorExpression; 
        public static explicit operator VariableExpression(LambdaExpression lambda)=> lambda.Expression as VariableExpression;

        /// <summary>
        /// An absent inner expression reads as Undefined with a null value.
        /// </summary>
        public override ValueTypes ValueType => Expression?.ValueType ?? ValueTypes.Undefined;
        public override object Value => Expression?.Value;
        public override System.Linq.Expressions.ExpressionType ExpressionType => System.Linq.Expressions.ExpressionType.Lambda;

        private Expression Expression { get; }

        /// <summary>
        /// Returns the first parameter whose name matches exactly, or null when none matches.
        /// </summary>
        [CanBeNull]
        public ParameterExpression this[string parameterName] => _parameters.FirstOrDefault(p => p.ParameterName == parameterName);

        public IEnumerator<ParameterExpression> GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        /// <summary>
        /// Exposes the list in the order that defines the delegate's argument positions.
        /// </summary>
        public IReadOnlyList<ParameterExpression> Parameters => _parameters;

        IEnumerable<Expression> IParameterizedExpression.Parameters => _parameters;
    }
}

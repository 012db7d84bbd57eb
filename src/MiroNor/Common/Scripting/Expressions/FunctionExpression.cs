using System;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Scripting.Expressions
{
    /// <summary>
    /// Represents a generic function invocation. 
    /// </summary>
    public sealed class FunctionExpression : FunctionExpressionBase
    {
        /// <summary>
        /// The delegate is stored before Initialize runs.
        /// </summary>
        public FunctionExpression([NotNull] IEnumerable<Expression> parameters, [NotNull] Func<object[], object> functionImpl, [NotNull] ValueTypes resultType, string expressionInfoName = "")
        {
            _functionImpl = functionImpl;
            Initialize(parameters, resultType, expressionInfoName);
        }

        /// <summary>
        /// All parameter values are read in order on every call and packed into a new array.
        /// </summary>
        [CanBeNull]
        public override object Value => _functionImpl(Parameters.Select(e => e.Value).ToArray());

        /// <summary>
        /// Returns the untyped delegate as stored, for internal callers.
        /// </summary>
        internal System.Delegate GetDelegate()
        {
            return _functionImpl;
        }

        private readonly Func<object[], object> _functionImpl;
    }

    /// <summary>
    /// Represents a function invocation with no parameters. 
    /// </summary>
    /// <typeparam name="TRet">Result type of the expression. Must be <see cref="Parameters.ValueType.StorageType"/> compatible with <see cref="FunctionExpressionBase.ValueType"/>.</typeparam>
    public sealed class FunctionExpression<TRet> : TypedFunctionExpressionBase
    {
        public FunctionExpression([NotNull] Func<TRet> functionImpl, [CanBeNull] ValueTypes? resultType = null, string expressionInfoName = "")
        {
            Initialize(functionImpl, resultType, expressionInfoName);
        }

        /// <summary cref="FunctionExpression{TRet}(System.Func{TRet},System.Nullable{ValueTypes},string)"/>
        internal FunctionExpression(FunctionExpression source)
            : base(source)
        {
            // Converting an untyped function checks TRet against its result and an empty list of
            // parameter types, so a source that takes parameters cannot become this zero-argument
            // form.
            ThrowIfInvalidReturnType(typeof(TRet));
            ThrowIfInvalidParameterTypes();
        }

        /// <summary cref="FunctionExpression{TRet}(System.Func{TRet},System.Nullable{ValueTypes},string)"/>
        internal FunctionExpression(LambdaExpression source)
            : base(source)
        {
            // Only the return type is checked here, against the storage type of the lambda's
            // ValueType; no parameter list is checked.
            ThrowIfInvalidReturnType(typeof(TRet), ValueTypeInfo.For(source.ValueType).StorageType);
        }
    }

    /// <summary>
    /// Represents a function invocation with one parameter. 
    /// </summary>
    /// <typeparam name="T1">Type of the single parameter. Must be <see cref="Parameters.ValueType.StorageType"/> compatible with the parameter.</typeparam>
    /// <typeparam name="TRet">Result type of the expression. Must be <see cref="Parameters.ValueType.StorageType"/> compatible with <see cref="FunctionExpressionBase.ValueType"/>.</typeparam>
    public sealed class FunctionExpression<T1, TRet> : TypedFunctionExpressionBase
    {
        public FunctionExpression([NotNull] Func<T1, TRet> functionImpl, [CanBeNull] ValueTypes? resultType = null, string expressionInfoName = "")
        {
            Initialize(functionImpl, resultType, expressionInfoName);
        }

        /// <summary cref="FunctionExpression{T1, TRet}(System.Func{T1,TRet},System.Nullable{ValueTypes},string)"/>
        internal FunctionExpression(FunctionExpression source)
            : base(source)
        {
            // The same checks as for the zero-argument form, with exactly one parameter type, T1.
            ThrowIfInvalidReturnType(typeof(TRet));
            ThrowIfInvalidParameterTypes(typeof(T1));
        }

        /// <summary cref="FunctionExpression{T1, TRet}(System.Func{T1,TRet},System.Nullable{ValueTypes},string)"/>
        internal FunctionExpression(LambdaExpression source)
            : base(source)
        {
            // For a lambda source, TRet is checked against the lambda's storage type and T1
            // against its single parameter.
            ThrowIfInvalidReturnType(typeof(TRet), ValueTypeInfo.For(source.ValueType).StorageType);
            ThrowIfInvalidParameterTypes(typeof(T1));
        }
    }
}

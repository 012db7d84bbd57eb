/*
 * Typed wrappers for script functions that take two, three or four arguments, generic over the
 * argument types and the return type TRet. Each wrapper can be built in three ways: from a Func
 * delegate passed to Initialize with an optional result type and name, from an untyped
 * FunctionExpression, or from a LambdaExpression through its CreateFunction methods. On the two
 * internal paths the base constructor copies the source first. The generic arguments are then
 * checked through ThrowIfInvalidReturnType and ThrowIfInvalidParameterTypes.
 */
using System;

namespace MiroNor.Common.Scripting.Expressions
{
    public sealed class FunctionExpression<T1,T2,TRet> : TypedFunctionExpressionBase
    {
        public FunctionExpression([Annotations.NotNull] Func<T1,T2,TRet> functionImpl, [Annotations.CanBeNull] Parameters.ValueTypes? resultType = null, string expressionInfoName="")
        {
            Initialize(functionImpl,resultType,expressionInfoName);
        }
        /// <summary>
        /// Converts an untyped function. The return check gets null where the lambda path passes a
        /// storage type, and the argument types are checked in declaration order.
        /// </summary>
        internal FunctionExpression(FunctionExpression source):base(source)
        {
            ThrowIfInvalidReturnType(typeof(TRet), null);
            ThrowIfInvalidParameterTypes(typeof(T1), typeof(T2));
        }
        /// <summary>
        /// From a lambda, TRet is checked against the storage type that ValueTypeInfo gives for the
        /// lambda's value type, and T1 and T2 are checked in order.
        /// </summary>
        internal FunctionExpression(LambdaExpression source):base(source)
        {
            ThrowIfInvalidReturnType(typeof(TRet),MiroNor.Common.Parameters.ValueTypeInfo.For(source.ValueType).StorageType);
            ThrowIfInvalidParameterTypes(typeof(T1), typeof(T2));
        }
    }


    /// <summary>
    /// Uses the same three construction paths as the two-argument form, with T3 added to the
    /// parameter type checks.
    /// </summary>
    public sealed class FunctionExpression<T1,T2,T3,TRet> : TypedFunctionExpressionBase
    {
        public FunctionExpression([Annotations.NotNull] Func<T1,T2,T3,TRet> functionImpl, [Annotations.CanBeNull] Parameters.ValueTypes? resultType = null, string expressionInfoName="")
        {
            Initialize(functionImpl,resultType,expressionInfoName);
        }
        internal FunctionExpression(FunctionExpression source):base(source)
        {
            ThrowIfInvalidReturnType(typeof(TRet), null);
            ThrowIfInvalidParameterTypes(typeof(T1), typeof(T2), typeof(T3));
        }
        internal FunctionExpression(LambdaExpression source):base(source)
        {
            ThrowIfInvalidReturnType(typeof(TRet),MiroNor.Common.Parameters.ValueTypeInfo.For(source.ValueType).StorageType);
            ThrowIfInvalidParameterTypes(typeof(T1), typeof(T2), typeof(T3));
        }
    }
    
    
    /// <summary>
    /// Uses the same three construction paths again, with T3 and T4 added to the parameter type
    /// checks.
    /// </summary>
    public sealed class FunctionExpression<T1,T2,T3,T4,TRet>:TypedFunctionExpressionBase
    {
        public FunctionExpression([Annotations.NotNull] Func<T1,T2,T3,T4,TRet> functionImpl, [Annotations.CanBeNull] Parameters.ValueTypes? resultType = null, string expressionInfoName="")
        {
            Initialize(functionImpl,resultType,expressionInfoName);
        }
        internal FunctionExpression(FunctionExpression source):base(source)
        {
            ThrowIfInvalidReturnType(typeof(TRet), null);
            ThrowIfInvalidParameterTypes(typeof(T1), typeof(T2), typeof(T3), typeof(T4));
        }
        internal FunctionExpression(LambdaExpression source):base(source)
        {
            ThrowIfInvalidReturnType(typeof(TRet),MiroNor.Common.Parameters.ValueTypeInfo.For(source.ValueType).StorageType);
            ThrowIfInvalidParameterTypes(typeof(T1), typeof(T2), typeof(T3), typeof(T4));
        }
    }
}

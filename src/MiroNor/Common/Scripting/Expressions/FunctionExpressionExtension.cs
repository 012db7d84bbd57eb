/*
 * Wraps an untyped FunctionExpression in FunctionExpression<TRet> and rejects a null source with
 * ArgumentNullException.
 */
using System;

namespace MiroNor.Common.Scripting.Expressions
{
    public static class FunctionExpressionExtension
    {
        public static FunctionExpression<TRet> Cast<TRet>(this FunctionExpression @this)
        {
            if (@this == null) throw new ArgumentNullException(nameof(@this));

            return new FunctionExpression<TRet>(@this);
        }
    }
}

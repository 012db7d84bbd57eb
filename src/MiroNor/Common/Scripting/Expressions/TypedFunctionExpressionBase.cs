/*
 * Wraps a delegate as a function expression whose parameters are generated from the delegate's
 * method signature. Initialize stores the delegate and hands the base one fresh typed parameter
 * expression per method parameter, plus a result type. Value then invokes the delegate dynamically
 * with the parameters' current values, in order. Derived classes use the two check helpers to
 * validate the signature against expected CLR types.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Parameters;

#endregion

namespace MiroNor.Common.Scripting.Expressions
{
    /// <summary>
    /// Base class for typed function expressions
    /// </summary>
    public abstract class TypedFunctionExpressionBase : FunctionExpressionBase
    {
        /// <summary>
        /// Set by a constructor or by Initialize; Value and both check helpers read it, so it must
        /// be set before either is used.
        /// </summary>
        private Delegate _functionImpl;


        /// <summary>
        /// Constructs a null-initialized function expression
        /// </summary>
        protected internal TypedFunctionExpressionBase()
        { }


        /// <summary>
        /// Create a new TypedFunctionExpressionBase out of a FunctionExpression
        /// </summary>
        /// <param name="source"></param>
        protected internal TypedFunctionExpressionBase(FunctionExpression source) : base(source)
        {
            // Takes the already built delegate from the source function expression.
            _functionImpl = source.GetDelegate();
        }


        protected internal TypedFunctionExpressionBase(LambdaExpression source) : base(source)
        {
            // Builds the delegate from the lambda once, at construction.
            _functionImpl = source.CreateDelegate();
        }


        /// <summary>
        /// Initializes the typed function expression
        /// </summary>
        /// <param name="functionImpl">The function implementation (delegate or lambda expression)</param>
        /// <param name="resultType">The expected result type of the function</param>
        protected void Initialize([NotNull] Delegate functionImpl,
                                  [CanBeNull] ValueTypes? resultType = null,
                                  string expressionInfoName = "")
        {
            // Stored before BuildParameters is enumerated, since that iterator reads this field.
            _functionImpl = functionImpl;

            // Without an explicit result type, the type is derived from the delegate method.
            Initialize(BuildParameters(),
                       resultType ?? functionImpl.Method.GetValueType(),
                       expressionInfoName);
        }


        /// <summary>
        /// Executes the expression and returns the result
        /// </summary>
        [CanBeNull]
        public override object Value => _functionImpl.DynamicInvoke(Parameters.Select(p => p.Value).ToArray());


        /// <summary>
        /// Lazy iterator that yields one parameter expression per method parameter, named after it
        /// and backed by a new typed value of that parameter's value type.
        /// </summary>
        private IEnumerable<Expression> BuildParameters()
        {
            foreach(var par in _functionImpl.GetMethodInfo().GetParameters())
            {
                var type = par.GetValueType();
                yield return new ParameterExpression(TypedValue.New(type).AsObservable(),
                                                     type,
                                                     par.Name);
            }
        }


        protected void ThrowIfInvalidReturnType(Type returnType,
                                                Type compareValue = null)
        {
            // Uses exact type equality, unlike the parameter check, so a derived return type
            // fails.
            var ptype = compareValue ?? ValueTypeInfo.For(_functionImpl.GetMethodInfo().GetValueType()).StorageType;
            if(returnType != ptype)
            {
                throw new InvalidOperationException($"The return type '{ptype.Name}' of the method is not compatible with " +
                                                    $"the expected return type '{returnType}'");
            }
        }


        protected void ThrowIfInvalidParameterTypes(params Type[] paramTypes)
        {
            var parameterTypes = Parameters.Select(p => ValueTypeInfo.For(p.ValueType).StorageType).ToList();
            // The count is checked first, so the per-index loop below cannot run past either list.
            if(parameterTypes.Count != paramTypes.Length)
            {
                throw new InvalidOperationException("The signature of the method is invalid (different argument count)");
            }

            for(int i = 0; i < paramTypes.Length; i++)
            {
                // Each declared parameter storage type must accept the given type; for example,
                // object accepts typeof(string) but not the reverse.
                if(!parameterTypes[i].IsAssignableFrom(paramTypes[i]))
                {
                    throw new InvalidOperationException($"The signature of the method is invalid, parameter {i} of type {paramTypes[i].Name} which " +
                                                        $"is not compatible with the expected type {parameterTypes[i].Name}");
                }
            }
        }
    }
}

/*
 * Calls a named public method on the value produced by a source expression, passing the current
 * values of the argument expressions. The method is looked up lazily on the first read of Value or
 * ValueType. The lookup uses the runtime type of the source value, or the storage type of its
 * declared value type when that value is null, together with the storage types of the arguments.
 * The result is then cached for every later read. Reading Value also checks that the method's
 * return type fits the result type. Source changes are re-raised as this expression's own changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Scripting.Expressions
{
    public class MemberFunctionExpression : UnaryExpression, IParameterizedExpression
    {
        [NotNull] private readonly string _member;
        [NotNull] private readonly List<Expression> _parameters;
        /// <summary>
        /// Filled on the first lookup and never reset, so later source values of a different
        /// runtime type still use this method.
        /// </summary>
        private MethodInfo _memberInfo;
        /// <summary>
        /// Stays Undefined until the lookup derives it from the method's return type, unless a
        /// result type was passed to the constructor.
        /// </summary>
        private ValueTypes _valueType;


        public MemberFunctionExpression([NotNull] Expression source, [NotNull] string member,
                                        [CanBeNull] IEnumerable<Expression> parameters = null,
                                        [CanBeNull] ValueTypes? resultType = null)
        {
            _member = member;
            _valueType = resultType ?? ValueTypes.Undefined;
            _parameters = parameters.ToListIfNotEmpty().OrElse(() => new List<Expression>());
            Source = source;
            // Re-raises source changes so observers of this call see them; the argument
            // expressions are not subscribed here.
            source.ValueChanged += RaiseValueChanged;
        }


        [CanBeNull]
        public override object Value
        {
            get
            {
                var objValue = Source.Value;
                EnsureMemberInfoInit(objValue);

                ThrowIfMemberTypeIsIncompatible();

                // Arguments are evaluated afresh on every read, in list order, and the source
                // value is passed as the instance.
                return _memberInfo.Invoke(objValue, _parameters.Select(p => p.Value).ToArray());
            }
        }


        public override ValueTypes ValueType
        {
            get
            {
                EnsureMemberInfoInit(Source.Value);
                return _valueType;
            }
        }


        public override ExpressionType ExpressionType => ExpressionType.Invoke;


        [NotNull] public override Expression Source { get; }


        public override string ToString() => $".{_member}()";


        private void ThrowIfMemberTypeIsIncompatible()
        {
            // Uses assignability, not equality: a method returning a derived type passes when the
            // target storage type is its base class.
            var targetType = ValueTypeInfo.For(ValueType).StorageType;
            if(!targetType.IsAssignableFrom(_memberInfo.ReturnType))
            {
                throw new InvalidOperationException(
                    $"The method '{_member}' has a return type '{_memberInfo.ReturnType.Name}' which has no " +
                    $"conversion to the desired type '{targetType.Name}' ");
            }
        }


        private MethodInfo GetMethod(Type sourceType, Type[] arguments)
        {
            // This is a looser fallback. It takes the first public method with the same name and
            // argument count whose every parameter either equals the argument type, is object, or
            // is an enum type where the argument is the Enum placeholder.
            foreach(var m in sourceType.GetMethods().Where(m => m.Name == _member && m.GetParameters().Length == arguments.Length))
            {
                var candidate = m;
                var actualParameters = candidate.GetParameters();
                for(var i = 0; i < actualParameters.Length; i++)
                {
                    if((actualParameters[i].ParameterType != arguments[i]) 
                        && ((actualParameters[i].ParameterType != typeof(object))))
                    {
                        // ReSharper disable once MergeIntoPattern
                        if(!(actualParameters[i].ParameterType.IsEnum && (arguments[i] == typeof(Enum))))
                        {
                            candidate = null;
                            break;
                        }
                    }
                }
                if(candidate != null)
                {
                    return candidate;
                }
            }

            return null;
        }


        private void EnsureMemberInfoInit(object sourceValue)
        {
            if(_memberInfo != null)
            {
                return;
            }
            // With a null source value, the declared value type of the source decides which type
            // is searched.
            var type = sourceValue?.GetType() ?? ValueTypeInfo.For(Source.ValueType).StorageType;
            // Enum-typed arguments become the placeholder typeof(Enum), because their concrete
            // enum type is not known at this point.
            var parameterTypes = _parameters
                .Select(p => p.ValueType == ValueTypes.Enum ? typeof(Enum) : ValueTypeInfo.For(p.ValueType).StorageType)
                .ToArray();
            // The exact overload match is tried first, before the looser searches below.
            _memberInfo = type.GetMethod(_member, parameterTypes);
            if(_memberInfo == null)
            {
                _memberInfo = GetMethod(type, parameterTypes);
                // Last attempt: enum arguments are treated as Int32, so methods taking int
                // parameters can accept them.
                if(_memberInfo == null && parameterTypes.Contains(typeof(Enum)))
                {
                    for(int i = 0; i < parameterTypes.Length; i++)
                    {
                        if(parameterTypes[i] == typeof(Enum))
                        {
                            parameterTypes[i] = typeof(Int32);
                        }
                    }
                    _memberInfo = GetMethod(type, parameterTypes);
                }


                if (_memberInfo == null)
{
                    throw new InvalidOperationException($"Method with name '{_member}' was not found on value of type ({Source.ValueType}|" +
                                                        $"{sourceValue?.GetType().Name ?? "(null)"}). Arguments: " +
                                                        string.Join(",", parameterTypes.Select(t => t.Name)));
                }
            }
            if(_valueType == ValueTypes.Undefined)
            {
                // The result type is inferred from the resolved return type only when none was
                // fixed at construction.
                _valueType = ValueTypeInfo.TypeFor(_memberInfo.ReturnType);
            }
        }


        /// <summary>
        /// Exposes the argument expressions in the order they are passed to the method.
        /// </summary>
        public IEnumerable<Expression> Parameters => _parameters;
    }
}

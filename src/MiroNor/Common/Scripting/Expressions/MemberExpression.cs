/*
 * Reads a named member from the value of a source expression, finding the member by reflection on
 * first use and caching its accessors. The lookup tries a property first, then a field, then an
 * indexer that takes one string, in which case the member name is used as the key. Value,
 * ValueType and the access checks all go through EnsureMemberInfoInit. Whichever of them runs
 * first fixes the member, and later source values of another runtime type still use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Scripting.Expressions
{
    public class MemberExpression : UnaryExpression
    {
        private MemberInfo _memberInfo;
        private Func<object, object> _memberGet;
        private Action<object, object> _memberSet;
        private Type _memberType;
        private bool _memberIsStatic;
        private ValueTypes _valueType;
        /// <summary>
        /// Without a result type, the value type stays Undefined until resolution derives it from
        /// the member's CLR type.
        /// </summary>
        public MemberExpression([NotNull]Expression source, [NotNull] string member, ValueTypes? resultType = null)
        {
            MemberName = member;
            _valueType = resultType ?? ValueTypes.Undefined;
            Source = source;
            Source.ValueChanged += RaiseValueChanged;
        }
         
        [NotNull]
        public string MemberName { get; private set; }

        [CanBeNull]
        public override Object Value
        {
            get
            {
                switch (Source.ValueType)
                {
                    case ValueTypes.Dictionary:
                    case ValueTypes.Xml:
                        break;
                }
                // The source is evaluated once, and that same value is both checked and read.
                var sourceValue = Source.Value;
                ThrowIfNoReadAccess(sourceValue);
                return _memberGet(sourceValue);
            }
        }

        public override ValueTypes ValueType
        {
            // Reading the value type evaluates the source, because resolution may need the
            // source's runtime type.
            get
            {
                EnsureMemberInfoInit(Source.Value);
                return _valueType;
            }
        }
        public override System.Linq.Expressions.ExpressionType ExpressionType => System.Linq.Expressions.ExpressionType.MemberAccess;

        [NotNull]
        public override Expression Source { get; }

       
        public override string ToString()
        {
            return '.'+MemberName ;
        }
        /// <summary>
        /// The checks run in this order: a getter must exist, the member type must fit the storage
        /// type of the value type, and a null source is allowed only for a static member.
        /// </summary>
        private void ThrowIfNoReadAccess(object sourceValue)
        {
            EnsureMemberInfoInit(sourceValue);
            if (_memberGet == null)
            {
                throw new InvalidOperationException($"No access to member '{MemberName}' on value of type ({Source.ValueType}|{sourceValue?.GetType().Name??"(null)"})");
            }
            ThrowIfMemberTypeIsIncompatible(); 
            if (sourceValue == null && !_memberIsStatic)
            {
                throw new NullReferenceException($"Cannot access member '{MemberName}' on a null instance");
            }
        }

        private void ThrowIfMemberTypeIsIncompatible()
        {
            var actualTypeInfo = ValueTypeInfo.For(ValueType);
            Type referenceType = actualTypeInfo.StorageType;
            if (!referenceType.IsAssignableFrom(_memberType))
            {
                // An enum member is accepted where the storage type is int.
                if (_memberType.IsEnum && referenceType == typeof(int))
                    return;
                throw new InvalidOperationException($"The member '{MemberName}' is of type '{_memberType.Name}' which has no conversion to the desired type '{referenceType.Name}' ");
            }
        }

        private void EnsureMemberInfoInit(object sourceValue)
        {
            // The result is cached only once a member is found. When nothing matches, _memberInfo
            // stays null, _valueType is left as it was, and the next access searches again.
            if (_memberInfo != null) return;
            // A null source value falls back to the storage type of the source's value type, so
            // static members can still be found.
            var memberType = sourceValue?.GetType() ?? ValueTypeInfo.For(Source.ValueType).StorageType;
            _memberInfo = memberType.GetProperty(MemberName);
            _memberInfo = _memberInfo ?? memberType.GetField(MemberName);
            switch (_memberInfo)
            {
                case PropertyInfo info:
                    _memberType = info.PropertyType;
                    // A property counts as static when its getter is static, or its setter when it
                    // has no getter.
                    _memberIsStatic = (info.GetMethod ?? info.SetMethod)?.IsStatic ?? false;
                    if (info.CanRead) _memberGet = info.GetValue;
                    if (info.CanWrite) _memberSet = info.SetValue;
                    break;
                case FieldInfo info:
                {
                    _memberType = info.FieldType;
                    _memberIsStatic = info.IsStatic;
                    if (!info.Attributes.HasFlag(FieldAttributes.InitOnly))
                        _memberSet = info.SetValue;
                    _memberGet = info.GetValue;
                }
                    break;
                default: {

                    // Uses the first public property with exactly one string index parameter; for
                    // a dictionary keyed by string, that is its indexer.
                    var indexer = memberType.GetProperties().Where(p =>
                    {
                        var param = p.GetIndexParameters();
                        return param.Length == 1 && param[0].ParameterType == typeof(string);
                    }).FirstOrDefault();
                    if (indexer == null)
                    {
                        return ;
                    }
                    _memberInfo = indexer;
                    _memberGet = (instance) =>
                    {
                        try
                        {
                            return indexer.GetValue(instance, new object[] {MemberName});
                        }
                        catch (TargetInvocationException e) when (e.InnerException is KeyNotFoundException)
                        {
                            return null;
                        }
                    };
                    _memberSet = (instance, value) => indexer.SetValue(instance, value, new object[] { MemberName });
                    // The member type is taken from the value found under the key in the first
                    // source value, or is object when either is null. For example, a first value
                    // of 5 fixes the type to int for all later checks.
                    _memberType = sourceValue != null ? _memberGet(sourceValue)?.GetType() ?? typeof(object) : typeof(object);
                }
                    break;
            }

            if(_valueType == ValueTypes.Undefined)
                _valueType =ValueTypeInfo.TypeFor(_memberType);
        }
    }
}

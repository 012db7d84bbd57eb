/*
 * A constant expression whose value is checked once, at construction, against the CLR storage type
 * of its declared ValueTypes. Value then only returns that stored object. ToString renders the
 * value type with the value in brackets.
 */
using System;
using System.Text;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Scripting.Expressions
{
    public sealed class LiteralExpression : Expression
    {
        [CanBeNull]
        private readonly object _value;
        public LiteralExpression([CanBeNull] object value, ValueTypes type)
        {
            ValueType = type;
            var storageType = ValueTypeInfo.For(type).StorageType;
            // Null is accepted only when the storage type is a reference type. A value-typed
            // storage type makes the constructor throw ArgumentOutOfRangeException.
            if (value == null)
            {
                if (storageType.IsValueType)
                    throw new ArgumentOutOfRangeException(nameof(value),"The storage type is a 'ValueType', therefore <null> is not supported!: "+storageType.FullName);
               
                _value = null;
                return;
            }
            var valueType = value.GetType();
            // An exact type match is stored at once. Otherwise the check depends on the declared
            // type.
            if (valueType == storageType)
            {
                _value = value;
                return;
            }
            // For collections, the value's first generic argument must equal the storage type; for
            // a List<int> that argument is int.
            if (type == ValueTypes.Collection)
            {
                if(valueType.GenericTypeArguments[0] != storageType )
                    throw new InvalidOperationException($"The element-type {valueType.GenericTypeArguments[0]} is not matching the storage type: {storageType.FullName}");
            } 
            else if (type == ValueTypes.Enum)
            {
                // Enums pass when the storage type is int, whatever the value's type, or when the
                // value is itself an enum member.
                if (typeof(int) != storageType && valueType.BaseType != typeof(Enum))
                    throw new InvalidOperationException($"The type {valueType} is not matching the storage type: {storageType.FullName}");
            }
            else
            {
                // Any other value passes when it is assignable to the storage type, so a subclass
                // of the storage type is accepted.
                if (!storageType.IsAssignableFrom(valueType))
                    throw new InvalidOperationException($"The type {valueType} is not matching the storage type: {storageType.FullName}");
            }
            _value = value;
        }

        [CanBeNull]
        public override object Value => _value;
        public override ValueTypes ValueType { get; }
        public override System.Linq.Expressions.ExpressionType ExpressionType => System.Linq.Expressions.ExpressionType.Constant;

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(ValueType);
            sb.Append("(");
            // Decimals always show a dot and at least one fractional digit: a value that prints as
            // 2,5 becomes 2.5, and 3 becomes 3.0.
            if (ValueType == ValueTypes.Decimal)
            {
                var strNumber = Value.ToString().Replace(",",".");
                if(!strNumber.Contains(".")) strNumber+=".0";
                sb.Append(strNumber);
            }
            else
            {
                sb.Append(Value);
            }
            sb.Append(")");
            return sb.ToString();
        }
    }
}

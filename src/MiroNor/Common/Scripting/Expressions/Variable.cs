/*
 * Exposes an observable value as a parameter expression of a declared value type. Every read of
 * Value goes to the observable, and ValueChanged is raised whenever the observable reports a
 * change. The constructor checks that the observable's element type matches the storage type of
 * the declared value type.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;
using MiroNor.Common.Utils;

namespace MiroNor.Common.Scripting.Expressions
{
    public class VariableExpression : Expression
    {
        [NotNull]
        private readonly IObservableValue _observableValue;

        public VariableExpression([NotNull] IObservableValue value, ValueTypes type)
        {
            var storageType = ValueTypeInfo.For(type).StorageType;

            // Takes T from the first IObservableValue<T> the object implements. If there is none,
            // it falls back to the runtime type of the current value, and if that is null too, the
            // type check is skipped.
            Type observableValueType = value
                .GetType()
                .GetInterfaces()
                .FirstOrDefault(i =>
                    i.IsGenericType &&
                    i.GetGenericTypeDefinition() == typeof(IObservableValue<>))?.GenericTypeArguments[0];

            if (observableValueType == null)
            {
                observableValueType = value.Value?.GetType();
            }

            // For example, an IObservableValue<int> declared with a value type stored as long
            // throws here.
            if (observableValueType != null && storageType != observableValueType)
            {
                throw new Exception($"ObservableValue {observableValueType} does not match storagetype {storageType}");
            }

            ValueType = type;
            _observableValue = value;
            _observableValue.ValueChanged += OnInputValueChanged;
        }

        [CanBeNull]
        public override object Value => _observableValue.Value;
        public override ValueTypes ValueType { get; }
        public override ExpressionType ExpressionType => ExpressionType.Parameter;

        private void OnInputValueChanged(object sender, ValueChangedEventArgs e)
        {
            RaiseValueChanged();
        }

        public override string ToString()
        {
            var result = new StringBuilder();
            result.Append(ValueType);
            result.Append("(");
            result.Append(_observableValue.Value);
            result.Append(")");
            return result.ToString();
        }
    }
}

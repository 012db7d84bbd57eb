/*
 * Concrete typed value that stores a T and raises PropertyChanged only when an assignment changes
 * it under TypeInfo's comparison.
 */
using System;
using System.Runtime.Serialization;

namespace MiroNor.Common.Parameters
{
	[DataContract(Name = "GenericTypedValueOf{0}", Namespace = "")]
	public sealed class TypedValue<T> : TypedValue, IMutableTypedValue< T >
	{
		#region Construction

		internal TypedValue(IValueTypeInfo typeInfo)
			: base(typeInfo) {}

		#endregion Construction

		private T _value;

		[DataMember]
		public T Value
		{
			get { return _value; }
			set
			{
				// A non-null value equal to the current one by TypeInfo.AreEqual, or null over
				// null, changes nothing and raises no event.
				if (value != null && TypeInfo.AreEqual(_value, value))
					return;
				if (value == null && _value == null)
					return;
				_value = value;
				OnPropertyChanged();
			}
		}

		internal override object ObjectValue
		{
			get { return this.Value; }
			set { this.Value = (value is T) ? (T) value : (T) Convert.ChangeType(value, typeof(T), null); }
		}

		public override ITypedValueImpl Clone()
		{
			// Sets _value directly so the copy raises no PropertyChanged. TypeInfo.Clone supplies
			// the copied value.
			return new TypedValue< T >(TypeInfo) { _value = (T)TypeInfo.Clone(this.Value) };
		}
	}
}

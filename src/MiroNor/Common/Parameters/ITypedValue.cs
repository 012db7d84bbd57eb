using System;
using System.ComponentModel;
using System.IO;
using System.Xml;

namespace MiroNor.Common.Parameters
{
	/// <summary>
	/// A value together with the <see cref="ValueTypes"/> it is meant as.
	/// </summary>
	public interface ITypedValue
	{
		ValueTypes Type { get; }

		object Value { get; }
	}

	/// <summary>
	/// A typed view of the same value; the covariant T lets ITypedValue&lt;string&gt; be used as
	/// ITypedValue&lt;object&gt;.
	/// </summary>
	public interface ITypedValue<out T> : ITypedValue
	{
		new T Value { get; }
	}

	/// <summary>
	/// A typed value that can be copied, compared and serialized.
	/// </summary>
	public interface ITypedValueImpl : ITypedValue, IEquatable<ITypedValue>
	{
		ITypedValueImpl Clone();

		Stream Serialize(Stream output = null);

		void Serialize(XmlWriter writer);

		string SerializeToString(bool useJson = true);
	}

	public interface IMutableTypedValue : ITypedValueImpl, INotifyPropertyChanged
	{
		/// <summary>
		/// Adds a setter over the same value; change notification comes through
		/// INotifyPropertyChanged.
		/// </summary>
		new object Value { get; set; }
	}

	public interface IMutableTypedValue<T> : IMutableTypedValue, ITypedValue<T>
	{
		new T Value { get; set; }
	}
}

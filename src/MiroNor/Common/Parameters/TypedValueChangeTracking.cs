/*
 * Wraps an ITypedValueImpl and raises PropertyChanged for "Value" whenever the wrapped holder
 * swaps its value or the held value reports a change of its own. The constructor subscribes to the
 * holder if it notifies, then hooks the current value. When the holder notifies,
 * UpdateWrappedValueTracking moves the subscription to the new value and re-raises only if the
 * instance actually differs. Changes from an XElement's Changed event or an INotifyPropertyChanged
 * value are forwarded as they are, and cloning, serialization and equality are passed to the
 * wrapped implementation.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Parameters
{
	/// <summary>
	/// Tracks changes for the wrapped value if it supports proper change detection
	/// 
	/// Currently those are only implementations of <see cref="INotifyPropertyChanged"/> or <see cref="XElement"/> values
	/// </summary>
	public sealed class TypedValueChangeTracking : ITypedValueImpl, INotifyPropertyChanged
	{
		/// <summary>
		/// The holder being observed; every ITypedValueImpl member of this class delegates to it.
		/// </summary>
		private readonly ITypedValueImpl _wrapped;
		/// <summary>
		/// At most one of these two fields is non-null: UpdateWrappedValueTracking clears both
		/// before subscribing to the new value.
		/// </summary>
		private INotifyPropertyChanged _wrappedValue;
		private XElement _wrappedXml;

		/// <summary>
		/// Private, so instances come only from For, which has already checked that something here
		/// can report changes.
		/// </summary>
		private TypedValueChangeTracking(ITypedValueImpl wrapped)
		{
			_wrapped = wrapped;
			if (_wrapped is INotifyPropertyChanged notify)
			{
				notify.PropertyChanged += OnWrappedValueChanged;
			}

			// The result is ignored because there is nothing to announce at construction time.
			UpdateWrappedValueTracking();
		}

		/// <summary>
		/// The wrapped value instance
		/// </summary>
		public object Value => _wrapped.Value;

		public ValueTypes Type => _wrapped.Type;

		/// <summary>
		/// A free slot for you to attach any information... must not contain really big or long living objects,
		/// as this might prevent e.g. values being properly garbage collected!
		/// </summary>
		public object Tag { get; private set; }

		/// <summary>
		/// Returns an existing tracker as it is, so a value is never wrapped twice, and in that
		/// case the tag argument is ignored. Returns null for null input, for values that are not
		/// ITypedValueImpl, and when neither the holder nor its value can report changes.
		/// </summary>
		[CanBeNull]
		public static TypedValueChangeTracking For([CanBeNull] ITypedValue toWrap, [CanBeNull] object tag = null)
		{
			if (toWrap is TypedValueChangeTracking tracked)
			{
				return tracked;
			}

			if (!(toWrap is ITypedValueImpl impl))
			{
				return null;
			}

			if (toWrap is INotifyPropertyChanged || toWrap.Value is XElement || toWrap.Value is INotifyPropertyChanged)
			{
				return new TypedValueChangeTracking(impl) { Tag = tag};
			}

			return null;
		}

		/// <summary>
		/// Returns false when Value is the same instance already subscribed; the == here compares
		/// object references. Otherwise it unsubscribes from the old value, subscribes to the new
		/// one and returns true. A value of any other type, such as a string, leaves both fields
		/// null and still returns true.
		/// </summary>
		private bool UpdateWrappedValueTracking()
		{
			if (_wrappedXml != null)
			{
				if (Value == _wrappedXml)
				{
					return false;
				}

				_wrappedXml.Changed -= OnWrappedXmlChanged;
				_wrappedXml = null;
			}

			if (_wrappedValue != null)
			{
				if (Value == _wrappedValue)
				{
					return false;
				}

				_wrappedValue.PropertyChanged -= OnWrappedValuePropertyChanged;
				_wrappedValue = null;
			}

			switch (Value)
			{	
				case XElement xml:
					_wrappedXml = xml;
					_wrappedXml.Changed += OnWrappedXmlChanged;
					break;
				case INotifyPropertyChanged changed:
					_wrappedValue = changed;
					_wrappedValue.PropertyChanged += OnWrappedValuePropertyChanged;
					break;
			}
			return true;
		}

		/// <summary>
		/// Runs for any property the holder names, but a change is announced only when the value
		/// instance was replaced.
		/// </summary>
		private void OnWrappedValueChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!UpdateWrappedValueTracking())
			{
				return;
			}

			OnPropertyChanged(nameof(Value));
		}

		private void OnWrappedValuePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged(nameof(Value));
		}

		/// <summary>
		/// XElement.Changed is also raised for edits to descendant nodes, so nested XML edits
		/// surface as a change of Value.
		/// </summary>
		private void OnWrappedXmlChanged(object sender, XObjectChangeEventArgs e)
		{
			OnPropertyChanged(nameof(Value));
		}

		/// <summary>
		/// Returns the wrapped clone itself, so the copy is not tracked.
		/// </summary>
		ITypedValueImpl ITypedValueImpl.Clone()
		{
			return _wrapped.Clone();
		}

		System.IO.Stream ITypedValueImpl.Serialize(System.IO.Stream output)
		{
			return _wrapped.Serialize(output);
		}

		void ITypedValueImpl.Serialize(XmlWriter writer)
		{
			_wrapped.Serialize(writer);
		}

		string ITypedValueImpl.SerializeToString(bool useJson)
		{
			return _wrapped.SerializeToString(useJson);
		}

		bool System.IEquatable<ITypedValue>.Equals(ITypedValue other)
		{
			return _wrapped.Equals(other);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Callers in this class pass nameof(Value) explicitly, so the caller-name default is not
		/// used here.
		/// </summary>
		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}

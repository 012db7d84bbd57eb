using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace MiroNor.Linq
{
	/// <summary>
	///     Observes a chain of members such as <c>() => a.B.C</c>. Every link that implements
	///     <see cref="INotifyPropertyChanged" /> is watched (weakly: the links don't keep the chain alive), and
	///     <see cref="ValueChanged" /> is raised when the value at the end of the chain changes.
	/// </summary>
	public abstract class PropertyChain : IObservableValue
	{
		private readonly MemberInfo[] _members;
		private readonly object[] _owners;
		private readonly IDisposable[] _registrations;
		private readonly object _defaultValue;
		private object _value;

		internal PropertyChain(object root, MemberInfo[] members, object defaultValue)
		{
			_members = members;
			_owners = new object[members.Length];
			_registrations = new IDisposable[members.Length];
			_defaultValue = defaultValue;
			Evaluate(0, root);
		}

		/// <summary>
		///     Creates a chain that observes the members read by <paramref name="chainExpression" />, e.g. <c>() => this.A.B</c>.
		/// </summary>
		/// <exception cref="ArgumentNullException">chainExpressionIsNull.</exception>
		/// <exception cref="ArgumentException">The expression is not a chain of member reads.</exception>
		public static PropertyChain<T> New<T>(Expression<Func<T>> chainExpression)
		{
			return new PropertyChainBuilder<T>().Parse(chainExpression).Create(null);
		}

		/// <inheritdoc />
		public event EventHandler<ValueChangedEventArgs> ValueChanged;

		/// <inheritdoc />
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		///     False when a link before the last one is null, so the chain has no value.
		/// </summary>
		public bool HasValue { get; private set; }

		/// <summary>
		///     The value at the end of the chain, or the default value when <see cref="HasValue" /> is false.
		/// </summary>
		public object Value => _value;

		/// <summary>
		/// Rebuilds the links from index to the end and replaces each old registration. Once an
		/// owner is null, every later instance link gets a null owner and no registration. A static
		/// member is still read with a null owner.
		/// </summary>
		private void Evaluate(int index, object owner)
		{
			var hasValue = true;
			for (var i = index; i < _members.Length; i++)
			{
				_registrations[i]?.Dispose();
				_registrations[i] = null;
				_owners[i] = owner;
				if (owner == null && !IsStatic(_members[i]))
				{
					hasValue = false;
					continue;
				}

				var notifier = owner as INotifyPropertyChanged;
				if (notifier != null)
				{
					var link = i;
					// Copying i gives each handler its own link index; capturing the loop variable
					// would give every handler the same final value.
					_registrations[i] = notifier.RegisterPropertyChangedWeak((s, e) => OnLinkChanged(link, e.PropertyName));
				}
				owner = GetValue(_members[i], owner);
			}

			HasValue = hasValue;
			// For () => a.B.C with a.B null, HasValue is false and Value is the default passed in,
			// for example null or 0.
			_value = hasValue ? owner : _defaultValue;
		}

		private void OnLinkChanged(int link, string propertyName)
		{
			var owner = _owners[link];
			// A null or empty property name means all properties changed, so the chain is
			// re-evaluated.
			if (owner == null || (!string.IsNullOrEmpty(propertyName) && propertyName != _members[link].Name))
			{
				return;
			}

			var oldValue = _value;
			// Only the links after the changed one are rebuilt. The changed link keeps its
			// registration because its owner is unchanged.
			Evaluate(link + 1, GetValue(_members[link], owner));
			if (Equals(oldValue, _value))
			{
				return;
			}

			PropertyChanged?.Invoke(this, ObservableValue.ValueChangedEventArgs);
			ValueChanged?.Invoke(this, new ValueChangedEventArgs(oldValue, _value));
		}

		private static bool IsStatic(MemberInfo member)
		{
			var property = member as PropertyInfo;
			// A member is either a property or a field; anything else makes the cast throw.
			return property != null ? property.GetMethod.IsStatic : ((FieldInfo)member).IsStatic;
		}

		private static object GetValue(MemberInfo member, object owner)
		{
			var property = member as PropertyInfo;
			return property != null ? property.GetValue(owner) : ((FieldInfo)member).GetValue(owner);
		}
	}

	/// <summary>
	///     A <see cref="PropertyChain" /> whose value is of type <typeparamref name="T" />.
	/// </summary>
	/// <typeparam name="T">The type of the value at the end of the chain.</typeparam>
	public sealed class PropertyChain<T> : PropertyChain, IObservableValue<T>
	{
		internal PropertyChain(object root, MemberInfo[] members)
			: base(root, members, default(T))
		{
		}

		/// <inheritdoc cref="PropertyChain.Value" />
		public new T Value => (T)base.Value;
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using MiroNor.Collections;

namespace MiroNor.Linq
{
	/// <summary>
	///     Provides query methods over <see cref="IObservableValue{T}" /> types.
	/// </summary>
	public static class ObservableValue
	{
		/// <summary>
		///     The property changed event args for the Value property.
		/// </summary>
		public static readonly PropertyChangedEventArgs ValueChangedEventArgs = new PropertyChangedEventArgs(nameof(IObservableValue.Value));

		/// <summary>
		///     Wraps an <see cref="IObservableValue{T}" /> in a <see cref="IObservableEnumerable{T}" /> instance.
		/// </summary>
		/// <typeparam name="T">The type of elements of source.</typeparam>
		/// <param name="value">The value to wrap.</param>
		/// <returns>An <see cref="IObservableEnumerable{T}" /> instance that acts as the wrapper for <paramref name="value" />.</returns>
		/// <exception cref="ArgumentNullException">valueIsNull.</exception>
		public static IObservableEnumerable<T> AsObservableEnumerable<T>(this IObservableValue<T> value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			return new ObservableValueToObservableEnumerable<T>(value);
		}

		/// <summary>
		///     Creates an <see cref="IObservableValue{T}" /> that invokes the <paramref name="valueFactory"/> to obtain the value the first time the value is used.
		/// </summary>
		/// <typeparam name="T">The type of value.</typeparam>
		/// <param name="valueFactory">The value factory.</param>
		/// <returns>The lazily created observable value.</returns>
		/// <exception cref="ArgumentNullException">valueFactoryIsNull.</exception>
		public static IObservableValue<T> Lazy<T>(Func<IObservableValue<T>> valueFactory)
		{
			if (valueFactory == null)
			{
				throw new ArgumentNullException(nameof(valueFactory));
			}

			// The factory is not called here. ObservableValueLazy runs it on the first read of
			// Value.
			return new ObservableValueLazy<T>(valueFactory);
		}

		/// <summary>
		///     Attaches a callback that will be invoked whenever the value changes.
		/// </summary>
		/// <typeparam name="TObservableValue">The type of <paramref name="value" />.</typeparam>
		/// <param name="value">The observable value.</param>
		/// <param name="onChange">The callback to invoke whenever the value changes.</param>
		/// <param name="invokeNow">True to immediately invoke the callback, false to only invoke when it changes.</param>
		/// <returns><paramref name="value"/>.</returns>
		/// <exception cref="ArgumentNullException">valueIsNull -or- onChangeIsNull.</exception>
		/// <remarks>
		///     If you are calling this in a constructor of a ViewModel you should always pass <paramref name="invokeNow" /> as
		///     true
		///     to ensure that the update is triggered. Otherwise the value will only be pushed when it has changed.
		/// </remarks>
		public static TObservableValue OnChange<TObservableValue>(this TObservableValue value, Action onChange, bool invokeNow = false)
			where TObservableValue : IObservableValue
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			if (onChange == null)
			{
				throw new ArgumentNullException(nameof(onChange));
			}

			// The lambda ignores the event arguments. onChange stays reachable for as long as
			// value's ValueChanged event holds this handler.
			value.ValueChanged += (_, __) => { onChange(); };

			// The handler is subscribed before the immediate call, so a change raised while
			// onChange runs is also delivered to it.
			if (invokeNow)
			{
				onChange();
			}

			return value;
		}

		/// <summary>
		///     Attaches a callback that will be invoked whenever the value changes.
		/// </summary>
		/// <typeparam name="TObservableValue">The type of <paramref name="value" />.</typeparam>
		/// <typeparam name="T">The type of value.</typeparam>
		/// <param name="value">The observable value.</param>
		/// <param name="onChange">The callback to invoke whenever the value changes.</param>
		/// <param name="invokeNow">True to immediately invoke the callback, false to only invoke when it changes.</param>
		/// <returns><paramref name="value"/>.</returns>
		/// <exception cref="ArgumentNullException">valueIsNull -or- onChangeIsNull.</exception>
		/// <remarks>
		///     If you are calling this in a constructor of a ViewModel you should always pass <paramref name="invokeNow" /> as
		///     true
		///     to ensure that the update is triggered. Otherwise the value will only be pushed when it has changed.
		/// </remarks>
		public static TObservableValue OnChange<TObservableValue, T>(this TObservableValue value, Action<T> onChange, bool invokeNow = false)
			where TObservableValue : IObservableValue<T>
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			if (onChange == null)
			{
				throw new ArgumentNullException(nameof(onChange));
			}

			// NewValue is carried as object and cast back to T on every change.
			value.ValueChanged += (_, args) => { onChange((T)args.NewValue); };

			if (invokeNow)
			{
				// The immediate call reads the current Value, since there are no event arguments
				// yet.
				onChange(value.Value);
			}

			return value;
		}

		/// <summary>
		///     Attaches a callback that will be invoked whenever the value changes.
		/// </summary>
		/// <typeparam name="TObservableValue">The type of <paramref name="value" />.</typeparam>
		/// <typeparam name="T">The type of value.</typeparam>
		/// <param name="value">The observable value.</param>
		/// <param name="onChange">The callback to invoke whenever the value changes.</param>
		/// <param name="invokeNow">True to immediately invoke the callback, false to only invoke when it changes.</param>
		/// <returns><paramref name="value" />.</returns>
		/// <exception cref="ArgumentNullException">valueIsNull -or- onChangeIsNull.</exception>
		/// <remarks>
		///     If you are calling this in a constructor of a ViewModel you should always pass <paramref name="invokeNow" /> as
		///     true
		///     to ensure that the update is triggered. Otherwise the value will only be pushed when it has changed.
		/// </remarks>
		public static TObservableValue OnChange<TObservableValue, T>(this TObservableValue value, Action<TObservableValue, T> onChange, bool invokeNow = false)
			where TObservableValue : IObservableValue<T>
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			if (onChange == null)
			{
				throw new ArgumentNullException(nameof(onChange));
			}

			// The sender is cast to TObservableValue. This holds only while value raises
			// ValueChanged with itself as sender.
			value.ValueChanged += (ov, args) => { onChange((TObservableValue)ov, (T)args.NewValue); };

			if (invokeNow)
			{
				onChange(value, value.Value);
			}

			return value;
		}

		/// <summary>
		///     Attaches a callback that will be invoked whenever the value changes.
		/// </summary>
		/// <typeparam name="TObservableValue">The type of <paramref name="value" />.</typeparam>
		/// <param name="value">The observable value.</param>
		/// <param name="raisePropertyChanged">The callback to invoke whenever the value changes.</param>
		/// <param name="propertyName">The name of the property whose value is wrapped by this observable value.</param>
		/// <returns><paramref name="value" />.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="value" />IsNull -or- <paramref name="raisePropertyChanged" />IsNull -or- <paramref name="propertyName" />IsNull.</exception>
		/// <remarks>
		///     This method is typically used in the ViewModel to raise PropertyChanged for the property backed by the value.
		/// </remarks>
		public static TObservableValue OnChange<TObservableValue>(
			this TObservableValue value,
			Action<string> raisePropertyChanged,
			string propertyName)
			where TObservableValue : IObservableValue
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			if (raisePropertyChanged == null)
			{
				throw new ArgumentNullException(nameof(raisePropertyChanged));
			}

			if (propertyName == null)
			{
				throw new ArgumentNullException(nameof(propertyName));
			}

			// This overload has no immediate call, so raisePropertyChanged runs only on later
			// changes.
			value.ValueChanged += (_, __) => { raisePropertyChanged(propertyName); };

			return value;
		}

		/// <summary>
		///     Attaches a callback that will be invoked whenever the value changes.
		/// </summary>
		/// <typeparam name="TObservableValue">The type of <paramref name="value" />.</typeparam>
		/// <typeparam name="TProp">The type of the property provided by <paramref name="property" />.</typeparam>
		/// <param name="value">The observable value.</param>
		/// <param name="raisePropertyChanged">The callback to invoke whenever the value changes.</param>
		/// <param name="property">
		///     The property that is backed by the <paramref name="value" />. The expression should only read from
		///     this property.
		/// </param>
		/// <returns><paramref name="value" />.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="value" />IsNull -or- <paramref name="raisePropertyChanged" />IsNull -or- <paramref name="property" />IsNull.</exception>
		/// <exception cref="ArgumentException"><paramref name="property" /> does not resolve to just a property.</exception>
		/// <remarks>
		///     This method ensures that the name of the property is taken from the compiler so it can't be invalid.
		/// </remarks>
		public static TObservableValue OnChange<TObservableValue, TProp>(
			this TObservableValue value,
			Action<string> raisePropertyChanged,
			Expression<Func<TProp>> property)
			where TObservableValue : IObservableValue
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			if (raisePropertyChanged == null)
			{
				throw new ArgumentNullException(nameof(raisePropertyChanged));
			}

			if (property == null)
			{
				throw new ArgumentNullException(nameof(property));
			}

			// Only the outermost node is checked. Both () => Foo and () => a.b.Foo yield "Foo",
			// and a field access also passes. A conversion node, such as boxing an int property
			// into object, is not a MemberExpression and throws.
			var memberExpression = property.Body as MemberExpression;
			if (memberExpression == null)
			{
				throw new ArgumentException("The expression should only read from a property.", nameof(property));
			}

			// The name is resolved once here rather than on every change.
			var propertyName = memberExpression.Member.Name;

			// propertyName is captured by the handler, so the expression tree is not kept or
			// re-evaluated.
			value.ValueChanged += (_, __) => { raisePropertyChanged(propertyName); };

			return value;
		}

		/// <summary>
		///     Transforms the value of <paramref name="source" /> into a new value via the provided
		///     <paramref name="selector" />.
		/// </summary>
		/// <typeparam name="TSource">The type of the source.</typeparam>
		/// <typeparam name="TResult">The type of the result.</typeparam>
		/// <param name="source">The input.</param>
		/// <param name="selector">The transform to apply to <paramref name="source" />.</param>
		/// <param name="alwaysRaiseValueChanged">
		///     True to always raise ValueChanged, false to raise it whenever the result
		///     value differs from the last result value.
		/// </param>
		/// <returns>An <see cref="IObservableValue{T}" /> instance.</returns>
		/// <exception cref="ArgumentNullException">sourceIsNull -or- selectorIsNull.</exception>
		/// <remarks>
		///     Changes to <paramref name="source" /> are tracked, unlike LINQ which will not be notified of those.
		/// </remarks>
		public static IObservableValue<TResult> Select<TSource, TResult>(
			this IObservableValue<TSource> source,
			Func<TSource, TResult> selector,
			bool alwaysRaiseValueChanged = false)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (selector == null)
			{
				throw new ArgumentNullException(nameof(selector));
			}

			// With alwaysRaiseValueChanged, the never-equal comparer makes every new result count
			// as a change. Otherwise null is passed to the base.
			return new ObservableValueSelect<TSource, TResult>(source, selector, alwaysRaiseValueChanged
				? NeverEqualsEqualityComparer<TResult>.Instance
				: null);
		}

		/// <summary>
		///     Transforms the value of <paramref name="source" /> into a new value via the provided
		///     <paramref name="selector" />.
		/// </summary>
		/// <typeparam name="TSource">The type of the source.</typeparam>
		/// <typeparam name="TResult">The type of the result.</typeparam>
		/// <param name="source">The input.</param>
		/// <param name="selector">The transform to apply to <paramref name="source" />.</param>
		/// <returns>An <see cref="IObservableValue{T}" /> instance.</returns>
		/// <exception cref="ArgumentNullException">sourceIsNull -or- selectorIsNull.</exception>
		/// <remarks>
		///     Changes to <paramref name="source" /> are tracked, unlike LINQ which will not be notified of those.
		/// </remarks>
		public static IObservableValue<TResult> Select<TSource, TResult>(
			this IObservableValue<TSource> source,
			Func<TSource, IObservableValue<TResult>> selector)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (selector == null)
			{
				throw new ArgumentNullException(nameof(selector));
			}

			// The inner Select produces a value of values. Unwrap flattens it, so the result
			// exposes the inner value's T rather than the inner value itself.
			return new ObservableValueSelect<TSource, IObservableValue<TResult>>(source, selector).Unwrap();
		}

		/// <summary>
		///     Transforms the value of <paramref name="source" /> into a new value via the provided
		///     <paramref name="selector" />.
		/// </summary>
		/// <typeparam name="TResult">The type of the result.</typeparam>
		/// <param name="source">The input.</param>
		/// <param name="selector">The transform to apply to <paramref name="source" />.</param>
		/// <param name="alwaysRaiseValueChanged">
		///     True to always raise ValueChanged, false to raise it whenever the result
		///     value differs from the last result value.
		/// </param>
		/// <returns>An <see cref="IObservableValue{T}" /> instance.</returns>
		/// <exception cref="ArgumentNullException">sourceIsNull -or- selectorIsNull.</exception>
		/// <remarks>
		///     Changes to <paramref name="source" /> are tracked, unlike LINQ which will not be notified of those.
		/// </remarks>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
		public static IObservableValue<TResult> Select<TResult>(this IObservableValue source, Func<object, TResult> selector, bool alwaysRaiseValueChanged = false)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (selector == null)
			{
				throw new ArgumentNullException(nameof(selector));
			}

			return new ObservableValueSelect<TResult>(source, selector, alwaysRaiseValueChanged
				? NeverEqualsEqualityComparer<TResult>.Instance
				: null);
		}

		/// <summary>
		///     Transforms a value of a source into a list.
		/// </summary>
		/// <typeparam name="TSource">The type of source.</typeparam>
		/// <typeparam name="TResult">The type of result.</typeparam>
		/// <param name="source">The value to inspect which is used to produce a new value.</param>
		/// <param name="selector">The transform to apply to the source value.</param>
		/// <returns>An <see cref="IObservableEnumerable{T}" /> instance.</returns>
		/// <exception cref="ArgumentNullException">sourceIsNull -or- selectorIsNull.</exception>
		/// <remarks>
		///     Changes to <paramref name="source" /> are tracked, unlike LINQ which will not be notified of those.
		/// </remarks>
		public static IObservableEnumerable<TResult> SelectMany<TSource, TResult>(this IObservableValue<TSource> source, Func<TSource, IEnumerable<TResult>> selector)
		{
			// No checks here, because the ObservableValueSelectMany constructor rejects a null
			// source or selector itself.
			return new ObservableValueSelectMany<TSource, TResult>(source, selector);
		}

		/// <summary>
		///     Tracks changes to the properties provided by <paramref name="chainExpression" />.
		/// </summary>
		/// <typeparam name="T">The type of value.</typeparam>
		/// <typeparam name="TProp">The type of property to track.</typeparam>
		/// <param name="source">The value to track.</param>
		/// <param name="chainExpression">An expression that describes the properties to track.</param>
		/// <returns>An <see cref="IObservableValue{T}" /> instance whose Value is equal to the Value of <paramref name="source" />.</returns>
		/// <exception cref="ArgumentNullException">sourceIsNull -or- chainExpressionIsNull.</exception>
		/// <remarks>
		///     Every link in the property chain must implement <see cref="INotifyPropertyChanged" />. If sender is a weak
		///     reference then so are all the items in the
		///     property chain and changes to those properties won't matter.
		///     <para />
		///     The member expression will be evaluated at least once (and more depending on the property chain).
		/// </remarks>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
		public static IObservableValue<T> Track<T, TProp>(this IObservableValue<T> source, Expression<Func<TProp>> chainExpression)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (chainExpression == null)
			{
				throw new ArgumentNullException(nameof(chainExpression));
			}

			// The chain expression is turned into a PropertyChain once, when tracking starts.
			return new ObservableValueTrack<T>(source, PropertyChain.New(chainExpression));
		}

		/// <summary>
		///     Tracks changes to <paramref name="target" />.<paramref name="event" />.
		/// </summary>
		/// <typeparam name="T">The type of value.</typeparam>
		/// <param name="source">The value to track.</param>
		/// <param name="target">The instance of an object that exposes the event named <paramref name="event" />.</param>
		/// <param name="event">The name of the event to track.</param>
		/// <returns>An <see cref="IObservableValue{T}" /> instance whose Value is equal to the Value of <paramref name="source" />.</returns>
		/// <exception cref="ArgumentNullException">sourceIsNull -or- targetIsNull -or- eventIsNull.</exception>
		/// <remarks>
		///     If sender is a weak reference
		///     then changes to that event won't matter.
		/// </remarks>
		public static IObservableValue<T> TrackEvent<T>(this IObservableValue<T> source, object target, string @event)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (target == null)
			{
				throw new ArgumentNullException(nameof(target));
			}

			if (@event == null)
			{
				throw new ArgumentNullException(nameof(@event));
			}

			return new ObservableValueTrack<T>(source, target, @event);
		}

		/// <summary>
		///     Unwraps a nested <see cref="IObservableValue{T}" /> instance.
		/// </summary>
		/// <typeparam name="T">The value type of <paramref name="source" />.</typeparam>
		/// <param name="source">The source of values to unwrap.</param>
		/// <returns>An <see cref="IObservableValue{T}" /> instance that contains an unwrapped value at all times.</returns>
		/// <exception cref="ArgumentNullException">sourceIsNull.</exception>
		public static IObservableValue<T> Unwrap<T>(this IObservableValue<IObservableValue<T>> source)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			return new ObservableValueUnwrap<T>(source);
		}

		/// <summary>
		///     Creates a new <see cref="IObservableValue{T}" /> that forwards to <paramref name="value"/>.
		/// </summary>
		/// <typeparam name="T">The type of the value.</typeparam>
		/// <param name="value">The value.</param>
		/// <returns>The <see cref="IObservableValue{T}" />.</returns>
		/// <remarks>
		///     The returned instance does not ever raise ValueChanged.
		/// </remarks>
		public static IObservableValue<T> Value<T>(T value)
		{
			return new SimpleObservableValue<T>(value);
		}

		/// <summary>
		///     Creates a new <see cref="IObservableValue{T}" /> that produces <c>default(T)</c>.
		/// </summary>
		/// <typeparam name="T">The type of the value.</typeparam>
		/// <returns>The <see cref="IObservableValue{T}" />.</returns>
		/// <remarks>
		///     The returned instance does not ever raise ValueChanged.
		/// </remarks>
		public static IObservableValue<T> Default<T>()
		{
			return new SimpleObservableValue<T>(default(T));
		}

		/// <summary>
		///     Creates a new <see cref="IObservableValue{T}" /> by zipping the latest values of multiple
		///     <see cref="IObservableValue{T}" />s.
		/// </summary>
		/// <typeparam name="TFirst">The type of the first source value.</typeparam>
		/// <typeparam name="TSecond">The type of the second source value.</typeparam>
		/// <typeparam name="TResult">The result type of the zipped value.</typeparam>
		/// <param name="first">The first source value.</param>
		/// <param name="second">The second source value.</param>
		/// <param name="resultSelector">The result selector of the combined value.</param>
		/// <returns>
		///     The resulting <see cref="IObservableValue{T}" />, which raises ValueChanged each time any of the source
		///     ValueChangeds change.
		/// </returns>
		/// <exception cref="ArgumentNullException">firstIsNull -or- secondIsNull -or- resultSelectorIsNull.</exception>
		public static IObservableValue<TResult> Zip<TFirst, TSecond, TResult>(
			IObservableValue<TFirst> first,
			IObservableValue<TSecond> second,
			Func<TFirst, TSecond, TResult> resultSelector)
		{
			if (first == null)
			{
				throw new ArgumentNullException(nameof(first));
			}

			if (second == null)
			{
				throw new ArgumentNullException(nameof(second));
			}

			if (resultSelector == null)
			{
				throw new ArgumentNullException(nameof(resultSelector));
			}

			// The selector closes over the sources and reads their current Value each time it
			// runs, so it always combines the latest values rather than values captured here.
			return new ObservableValueZip<TResult>(() => resultSelector(first.Value, second.Value), first, second);
		}

		/// <summary>
		///     Creates a new <see cref="IObservableValue{T}" /> by zipping the latest values of multiple
		///     <see cref="IObservableValue{T}" />s.
		/// </summary>
		/// <typeparam name="TFirst">The type of the first source value.</typeparam>
		/// <typeparam name="TSecond">The type of the second source value.</typeparam>
		/// <typeparam name="TThird">The type of the third source value.</typeparam>
		/// <typeparam name="TResult">The result type of the zipped value.</typeparam>
		/// <param name="first">The first source value.</param>
		/// <param name="second">The second source value.</param>
		/// <param name="third">The third source value.</param>
		/// <param name="resultSelector">The result selector of the combined value.</param>
		/// <returns>
		///     The resulting <see cref="IObservableValue{T}" />, which raises ValueChanged each time any of the source
		///     ValueChangeds change.
		/// </returns>
		/// <exception cref="ArgumentNullException">firstIsNull -or- secondIsNull -or- thirdIsNull -or- resultSelectorIsNull.</exception>
		public static IObservableValue<TResult> Zip<TFirst, TSecond, TThird, TResult>(
			IObservableValue<TFirst> first,
			IObservableValue<TSecond> second,
			IObservableValue<TThird> third,
			Func<TFirst, TSecond, TThird, TResult> resultSelector)
		{
			if (first == null)
			{
				throw new ArgumentNullException(nameof(first));
			}

			if (second == null)
			{
				throw new ArgumentNullException(nameof(second));
			}

			if (third == null)
			{
				throw new ArgumentNullException(nameof(third));
			}

			if (resultSelector == null)
			{
				throw new ArgumentNullException(nameof(resultSelector));
			}

			// Same shape as the two-source Zip: the latest values are read on each call of the
			// closure.
			return new ObservableValueZip<TResult>(() => resultSelector(first.Value, second.Value, third.Value), first, second, third);
		}

		/// <summary>
		///     Creates a new <see cref="IObservableValue{T}" /> by zipping the latest values of multiple
		///     <see cref="IObservableValue{T}" />s.
		/// </summary>
		/// <typeparam name="TFirst">The type of the first source value.</typeparam>
		/// <typeparam name="TSecond">The type of the second source value.</typeparam>
		/// <typeparam name="TThird">The type of the third source value.</typeparam>
		/// <typeparam name="TFourth">The type of the fourth source value.</typeparam>
		/// <typeparam name="TResult">The result type of the zipped value.</typeparam>
		/// <param name="first">The first source value.</param>
		/// <param name="second">The second source value.</param>
		/// <param name="third">The third source value.</param>
		/// <param name="fourth">The fourth source value.</param>
		/// <param name="resultSelector">The result selector of the combined value.</param>
		/// <returns>
		///     The resulting <see cref="IObservableValue{T}" />, which raises ValueChanged each time any of the source
		///     ValueChangeds change.
		/// </returns>
		/// <exception cref="ArgumentNullException">firstIsNull -or- secondIsNull -or- thirdIsNull -or- fourthIsNull -or- resultSelectorIsNull.</exception>
		public static IObservableValue<TResult> Zip<TFirst, TSecond, TThird, TFourth, TResult>(
			IObservableValue<TFirst> first,
			IObservableValue<TSecond> second,
			IObservableValue<TThird> third,
			IObservableValue<TFourth> fourth,
			Func<TFirst, TSecond, TThird, TFourth, TResult> resultSelector)
		{
			if (first == null)
			{
				throw new ArgumentNullException(nameof(first));
			}

			if (second == null)
			{
				throw new ArgumentNullException(nameof(second));
			}

			if (third == null)
			{
				throw new ArgumentNullException(nameof(third));
			}

			if (fourth == null)
			{
				throw new ArgumentNullException(nameof(fourth));
			}

			if (resultSelector == null)
			{
				throw new ArgumentNullException(nameof(resultSelector));
			}

			// Same shape as the two-source Zip, with four sources.
			return new ObservableValueZip<TResult>(() => resultSelector(first.Value, second.Value, third.Value, fourth.Value), first, second, third, fourth);
		}

		/// <summary>
		/// This type is created by and can only be by <see cref="AsObservableEnumerable{T}(IObservableValue{T})"/>.
		/// </summary>
		public sealed class ObservableValueToObservableEnumerable<T> : IObservableEnumerable<T>
		{
			private readonly IObservableValue<T> _value;

			private readonly IDisposable _valueChangedRegistration;

			/// <param name="value">The value to wrap.</param>
			/// <exception cref="ArgumentNullException">valueIsNull.</exception>
			public ObservableValueToObservableEnumerable(IObservableValue<T> value)
			{
				// The constructor is public, so it repeats the check made by
				// AsObservableEnumerable.
				if (value == null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				_value = value;

				// Registered through the weak helper. The returned handle is kept only so Dispose
				// can release it.
				_valueChangedRegistration = NotifyPropertyChanged.RegisterValueChangedWeak(
					_value,
					OnValueChanged);
			}

			private void OnValueChanged(object value, ValueChangedEventArgs e)
			{
				// A change is reported as a replace of the single item at index 0, using the old
				// and new values from the event.
				NotifyCollectionChangedEventHandler.RaiseReplace(
					CollectionChanged,
					this,
					e.NewValue,
					e.OldValue,
					0);
			}

			/// <inheritdoc />
			[SuppressMessage("Microsoft.Reliability", "CA2004:RemoveCallsToGCKeepAlive", Justification = "This should be raised.")]
			public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

			/// <inheritdoc />
			public T this[int index]
			{
				get
				{
					// The sequence always holds exactly one item, the current value, so 0 is the
					// only valid index.
					if (index != 0)
					{
						throw new ArgumentOutOfRangeException(nameof(index), "will only contain a single item ever.");
					}
					return _value.Value;
				}
			}

			/// <inheritdoc />
			public int Count
			{
				// Always 1, even when the current value is null or default.
				get { return 1; }
			}

			/// <inheritdoc />
			public IEnumerator<T> GetEnumerator()
			{
				// Being an iterator, Value is read on the first MoveNext, not when GetEnumerator
				// is called.
				yield return _value.Value;
			}

			/// <summary>
			/// Count never changes, so there is no property change to report and handlers are
			/// simply dropped.
			/// </summary>
			event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
			{
				add
				{
				}
				remove
				{
				}
			}

			/// <inheritdoc />
			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			/// <inheritdoc />
			public void Dispose()
			{
				// This releases only the subscription. The wrapped value is not disposed.
				_valueChangedRegistration.Dispose();
			}
		}
	}
}

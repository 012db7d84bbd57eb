/*
 * Provides LINQ-style extension methods over IObservableEnumerable. Instead of computing a result
 * once, each method builds a live operator object. Sequence operators such as Where, Select,
 * Concat, Skip and OrderBy return another observable enumerable, while aggregates such as All,
 * Any, Count and FirstOrDefault return an IObservableValue. Many overloads are built from others:
 * a predicate form is usually a Where or Select feeding the plain aggregate. Plain IEnumerable
 * arguments are first lifted through the AsObservableEnumerable ladder. Most overloads reject null
 * arguments with ArgumentNullException before any operator object is created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using MiroNor.Collections;

namespace MiroNor.Linq
{
    public static class ObservableEnumerable
    {
        /// <summary>
        /// Shared event args for Count notifications. The const below is a compile-time value, so
        /// reading it here during static initialization works even though it is declared
        /// afterwards.
        /// </summary>
        public static readonly PropertyChangedEventArgs CountPropertyEventArgs = new PropertyChangedEventArgs(CountPropertyName);
        /// <summary>
        /// Any&lt;T&gt; compares each incoming PropertyName against this string to decide whether
        /// to recompute its value.
        /// </summary>
        public const string CountPropertyName = "Count";

        /// <summary>
        /// Minimal IObservableValue used by AsObservableValue. Assigning Value raises nothing, so
        /// the owner must call RaiseValueChanged itself after each change.
        /// </summary>
        private class ObservableValueWrapper<T> : IObservableValue<T>
        {
            public T Value { get; set; }
            /// <summary>
            /// The non-generic interface reads the same Value, boxed for value types.
            /// </summary>
            object IObservableValue.Value => Value;

            public event EventHandler<ValueChangedEventArgs> ValueChanged;
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Only ValueChanged is raised here, and only when it has subscribers. PropertyChanged
            /// subscribers receive nothing from this method.
            /// </summary>
            public void RaiseValueChanged(object oldValue, object newValue)
            {
                if (ValueChanged != null)
                    ValueChanged(this, new ValueChangedEventArgs(oldValue, newValue));
            }
        }

        /// <summary>
        /// Passed as a method group wherever an element or wrapper selector should return the item
        /// itself. This lets the shorter GroupBy, ToLookup and Track overloads reuse the full ones.
        /// </summary>
        private static T Identity<T>(T value) => value;

        /// <summary>
        /// The result updates as the source changes. An empty source yields true, because All
        /// compares its count of true items with the total count and 0 equals 0.
        /// </summary>
        public static IObservableValue<bool> All(this IObservableEnumerable<bool> source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new All(source);
        }

        /// <summary>
        /// Projects each element through the predicate with Select, so the bool-only All aggregate
        /// can count how many projected values are true.
        /// </summary>
        public static IObservableValue<bool> All<T>(this IObservableEnumerable<T> source, Func<T, bool> predicate)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            return new All(new ObservableEnumerableSelect<T, bool>(source, predicate));
        }

        /// <summary>
        /// True while the source has at least one element. Any&lt;T&gt; reads the source's Count
        /// and refreshes only when a Count property change arrives.
        /// </summary>
        public static IObservableValue<bool> Any<T>(this IObservableEnumerable<T> source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new Any<T>(source);
        }

        /// <summary>
        /// Filters with Where first, so the result is true while the filtered view has any element.
        /// </summary>
        public static IObservableValue<bool> Any<T>(this IObservableEnumerable<T> source, Func<T, bool> predicate)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            return new Any<T>(new ObservableEnumerableWhere<T>(source, predicate));
        }

        /// <summary>
        /// Identity overload: an already observable source is returned unchanged, with no null
        /// check and no wrapper.
        /// </summary>
        public static IObservableEnumerable<T> AsObservableEnumerable<T>(this IObservableEnumerable<T> source) => source;

        /// <summary>
        /// An ObservableCollection is always wrapped in a ListWrapper, without first checking
        /// whether it already implements IObservableEnumerable.
        /// </summary>
        public static IObservableEnumerable<T> AsObservableEnumerable<T>(this ObservableCollection<T> source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new ListWrapper<T>(source);
        }

        /// <summary>
        /// A list that already implements IObservableEnumerable is returned as is; any other list
        /// is wrapped in a ListWrapper.
        /// </summary>
        public static IObservableEnumerable<T> AsObservableEnumerable<T>(this IList<T> source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return source as IObservableEnumerable<T> ?? new ListWrapper<T>(source);
        }

        /// <summary>
        /// Tries the most specific wrapper first: an existing IObservableEnumerable is kept, an
        /// IList becomes a ListWrapper, and any other ICollection becomes a CollectionWrapper. The
        /// cast to IObservableEnumerable&lt;T&gt; gives both conditional branches a common type.
        /// </summary>
        public static IObservableEnumerable<T> AsObservableEnumerable<T>(this ICollection<T> source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return source as IObservableEnumerable<T> ?? (source as IList<T> != null ? (IObservableEnumerable<T>)new ListWrapper<T>((IList<T>)source) : new CollectionWrapper<T>(source));
        }

        /// <summary>
        /// Same ladder with one more step: IObservableEnumerable, then IList, then ICollection,
        /// then EnumerableWrapper as the fallback. For example, a List&lt;int&gt; typed as
        /// IEnumerable&lt;int&gt; still gets a ListWrapper, while the result of an iterator method
        /// gets an EnumerableWrapper.
        /// </summary>
        public static IObservableEnumerable<T> AsObservableEnumerable<T>(this IEnumerable<T> source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return source as IObservableEnumerable<T> ?? (source as IList<T> != null ? (IObservableEnumerable<T>)new ListWrapper<T>((IList<T>)source) : source as ICollection<T> != null ? (IObservableEnumerable<T>)new CollectionWrapper<T>((ICollection<T>)source) : new EnumerableWrapper<T>(source));
        }

        /// <summary>
        /// Exposes the whole sequence as one value whose ValueChanged fires on every
        /// CollectionChanged of the source. Value is set to the source itself, so old and new
        /// values are normally the same reference and the event only signals that the contents
        /// changed. The handler is never detached, so the source keeps the wrapper reachable. A
        /// null source is not checked up front and fails when the handler is attached.
        /// </summary>
        public static IObservableValue<IEnumerable<T>> AsObservableValue<T>(this IObservableEnumerable<T> source)
        {
            var ret = new ObservableValueWrapper<IEnumerable<T>> { Value = source };
            // Holds the value last reported, so each event can pass it as the old value.
            IEnumerable<T> lastVal = ret.Value;
            source.CollectionChanged += (s, e) =>
            {
                var newVal = ret.Value;
                ret.RaiseValueChanged(lastVal, newVal);
                lastVal = newVal;
            };
            return ret;
        }

        /// <summary>
        /// Both inputs are already observable, so changes in either one reach the concatenation.
        /// </summary>
        public static IObservableEnumerable<TSource> Concat<TSource>(this IObservableEnumerable<TSource> first, IObservableEnumerable<TSource> second)
        {
            if (first == null) throw new ArgumentNullException(nameof(first));
            if (second == null) throw new ArgumentNullException(nameof(second));
            return new ObservableEnumerableConcat<TSource>(first, second);
        }

        /// <summary>
        /// The plain second sequence is lifted through AsObservableEnumerable, so the concat
        /// operator always receives two observable inputs.
        /// </summary>
        public static IObservableEnumerable<TSource> Concat<TSource>(this IObservableEnumerable<TSource> first, IEnumerable<TSource> second)
        {
            if (first == null) throw new ArgumentNullException(nameof(first));
            if (second == null) throw new ArgumentNullException(nameof(second));
            return new ObservableEnumerableConcat<TSource>(first, second.AsObservableEnumerable());
        }

        /// <summary>
        /// Here the plain first sequence is lifted instead, with the same wrapper ladder.
        /// </summary>
        public static IObservableEnumerable<TSource> Concat<TSource>(this IEnumerable<TSource> first, IObservableEnumerable<TSource> second)
        {
            if (first == null) throw new ArgumentNullException(nameof(first));
            if (second == null) throw new ArgumentNullException(nameof(second));
            return new ObservableEnumerableConcat<TSource>(first.AsObservableEnumerable(), second);
        }

        /// <summary>
        /// Built from Where plus Any. The filtered view keeps items equal to value under the
        /// comparer, and the result is true while that view is non-empty. The default equality
        /// comparer is used when none is given. Because value is captured by the predicate, it is
        /// fixed at call time.
        /// </summary>
        public static IObservableValue<bool> Contains<T>(this IObservableEnumerable<T> source, T value, IEqualityComparer<T> comparer = null)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            comparer = comparer ?? EqualityComparer<T>.Default;
            return new Any<T>(new ObservableEnumerableWhere<T>(source, v => comparer.Equals(v, value)));
        }

        /// <summary>
        /// Returns the live element count of the source as an observable int.
        /// </summary>
        public static IObservableValue<int> Count<T>(this IObservableEnumerable<T> source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new Count<T>(source);
        }

        /// <summary>
        /// Counts only the items that pass the predicate, by counting the Where view.
        /// </summary>
        public static IObservableValue<int> Count<T>(this IObservableEnumerable<T> source, Func<T, bool> predicate)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            return new Count<T>(new ObservableEnumerableWhere<T>(source, predicate));
        }

        /// <summary>
        /// The fallback defaults to default(T), for example 0 for int or null for a reference type.
        /// </summary>
        public static IObservableEnumerable<T> DefaultIfEmpty<T>(this IObservableEnumerable<T> source, T defaultValue = default(T))
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new DefaultIfEmptyObservableEnumerable<T>(source, defaultValue);
        }

        /// <summary>
        /// A null comparer is passed through unchanged to the distinct operator.
        /// </summary>
        public static IObservableEnumerable<T> Distinct<T>(this IObservableEnumerable<T> source, IEqualityComparer<T> comparer = null)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new ObservableEnumerableDistinct<T>(source, comparer);
        }

        /// <summary>
        /// Only negative indexes are rejected; no upper bound is checked here.
        /// </summary>
        public static IObservableValue<T> ElementAtOrDefault<T>(this IObservableEnumerable<T> source, int index, T defaultValue = default(T))
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index), "index should be at least 0.");
            return new ElementAtOrDefault<T>(source, index, defaultValue);
        }

        /// <summary>
        /// Returns the shared instance for T rather than creating a new object.
        /// </summary>
        public static IObservableEnumerable<T> Empty<T>() => EmptyObservableEnumerable<T>.Instance;

        /// <summary>
        /// The plain second sequence is lifted; the comparer may be null and is handed on as is.
        /// </summary>
        public static IObservableEnumerable<T> Except<T>(this IObservableEnumerable<T> first, IEnumerable<T> second, IEqualityComparer<T> comparer = null)
        {
            if (first == null) throw new ArgumentNullException(nameof(first));
            if (second == null) throw new ArgumentNullException(nameof(second));
            return new ObservableEnumerableExcept<T>(first, second.AsObservableEnumerable(), comparer);
        }

        public static IObservableEnumerable<T> Except<T>(this IObservableEnumerable<T> first, IObservableEnumerable<T> second, IEqualityComparer<T> comparer = null)
        {
            if (first == null) throw new ArgumentNullException(nameof(first));
            if (second == null) throw new ArgumentNullException(nameof(second));
            return new ObservableEnumerableExcept<T>(first, second, comparer);
        }

        public static IObservableEnumerable<T> Except<T>(this IEnumerable<T> first, IObservableEnumerable<T> second, IEqualityComparer<T> comparer = null)
        {
            if (first == null) throw new ArgumentNullException(nameof(first));
            if (second == null) throw new ArgumentNullException(nameof(second));
            return new ObservableEnumerableExcept<T>(first.AsObservableEnumerable(), second, comparer);
        }

        /// <summary>
        /// An empty exclusion list returns the source itself, so no extra operator is created.
        /// Otherwise the array is lifted; since it implements IList&lt;T&gt;, it gets a
        /// ListWrapper. Null is passed as the comparer.
        /// </summary>
        public static IObservableEnumerable<T> Except<T>(this IObservableEnumerable<T> source, params T[] excludes)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (excludes == null) throw new ArgumentNullException(nameof(excludes));
            return excludes.Length == 0 ? source : new ObservableEnumerableExcept<T>(source, excludes.AsObservableEnumerable(), null);
        }

        /// <summary>
        /// Hands the source and the fallback value to FirstOrDefault&lt;T&gt;. The predicate
        /// overload below applies Where first.
        /// </summary>
        public static IObservableValue<T> FirstOrDefault<T>(this IObservableEnumerable<T> source, T defaultValue = default(T))
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new FirstOrDefault<T>(source, defaultValue);
        }

        public static IObservableValue<T> FirstOrDefault<T>(this IObservableEnumerable<T> source, Func<T, bool> predicate, T defaultValue = default(T))
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            return new FirstOrDefault<T>(new ObservableEnumerableWhere<T>(source, predicate), defaultValue);
        }

        /// <summary>
        /// Each element is its own group member via Identity. Argument checks happen in the
        /// overload being called.
        /// </summary>
        public static IObservableEnumerable<IObservableGrouping<TKey, TSource>> GroupBy<TSource, TKey>(this IObservableEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer = null)
        {
            return GroupBy(source, keySelector, Identity, comparer);
        }

        /// <summary>
        /// Validates the source and both selectors; a null comparer is passed on as is.
        /// </summary>
        public static IObservableEnumerable<IObservableGrouping<TKey, TElement>> GroupBy<TSource, TKey, TElement>(this IObservableEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector, IEqualityComparer<TKey> comparer = null)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));
            if (elementSelector == null) throw new ArgumentNullException(nameof(elementSelector));
            return new ObservableEnumerableGroupBy<TSource, TKey, TElement>(source, keySelector, elementSelector, comparer);
        }

        /// <summary>
        /// Result-selector form without an element selector: elements pass through Identity into
        /// the four-argument overload.
        /// </summary>
        public static IObservableEnumerable<TResult> GroupBy<TSource, TKey, TResult>(this IObservableEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, Func<TKey, IObservableEnumerable<TSource>, TResult> resultSelector, IEqualityComparer<TKey> comparer = null)
        {
            return GroupBy(source, keySelector, Identity, resultSelector, comparer);
        }

        /// <summary>
        /// resultSelector is checked here; the other arguments are checked in the GroupBy overload
        /// it calls. Each grouping is then mapped with Select, passing the grouping itself as the
        /// observable sequence of its elements.
        /// </summary>
        public static IObservableEnumerable<TResult> GroupBy<TSource, TKey, TElement, TResult>(this IObservableEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector, Func<TKey, IObservableEnumerable<TElement>, TResult> resultSelector,
            IEqualityComparer<TKey> comparer = null)
        {
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            return GroupBy(source, keySelector, elementSelector, comparer).Select(grouping => resultSelector(grouping.Key, grouping));
        }

        /// <summary>
        /// Passes the source and fallback to LastOrDefault&lt;T&gt;. The predicate overload below
        /// filters with Where first.
        /// </summary>
        public static IObservableValue<T> LastOrDefault<T>(this IObservableEnumerable<T> source, T defaultValue = default(T))
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new LastOrDefault<T>(source, defaultValue);
        }

        public static IObservableValue<T> LastOrDefault<T>(this IObservableEnumerable<T> source, Func<T, bool> predicate, T defaultValue = default(T))
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            return new LastOrDefault<T>(new ObservableEnumerableWhere<T>(source, predicate), defaultValue);
        }

        /// <summary>
        /// Every callback is optional and may be null. The callbacks and invokeNow are passed
        /// unchanged to OnChange&lt;T&gt;, and that instance is returned as the disposable handle.
        /// </summary>
        public static IDisposable OnChange<T>(this IObservableEnumerable<T> source, Action<T> onAdd = null, Action<IEnumerable<T>> onAdds = null,
            Action<T> onRemove = null, Action<IEnumerable<T>> onRemoves = null, Action onReset = null, bool invokeNow = false)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new OnChange<T>(source, onAdd, onAdds, onRemove, onRemoves, onReset, invokeNow);
        }

        /// <summary>
        /// The comparer defaults to Comparer&lt;TKey&gt;.Default and is used unchanged for
        /// ascending order.
        /// </summary>
        public static IOrderedObservableEnumerable<T> OrderBy<T, TKey>(this IObservableEnumerable<T> source, Func<T, TKey> keySelector, IComparer<TKey> comparer = null)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));
            comparer = comparer ?? Comparer<TKey>.Default;
            return new OrderedObservableEnumerable<T, TKey>(source, keySelector, comparer);
        }

        /// <summary>
        /// Descending order reverses the comparer, either the given one via Reverse() or
        /// ReverseComparer's default. It then builds the same operator type that OrderBy uses.
        /// </summary>
        public static IOrderedObservableEnumerable<T> OrderByDescending<T, TKey>(this IObservableEnumerable<T> source, Func<T, TKey> keySelector,
            IComparer<TKey> comparer = null)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));
            comparer = comparer != null ? comparer.Reverse() : ReverseComparer<TKey>.Default;
            return new OrderedObservableEnumerable<T, TKey>(source, keySelector, comparer);
        }

        public static IObservableEnumerable<T> Reverse<T>(this IObservableEnumerable<T> source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new ObservableEnumerableReverse<T>(source);
        }

        public static IObservableEnumerable<TResult> Select<TSource, TResult>(this IObservableEnumerable<TSource> source, Func<TSource, TResult> selector)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (selector == null) throw new ArgumentNullException(nameof(selector));
            return new ObservableEnumerableSelect<TSource, TResult>(source, selector);
        }

        public static IObservableEnumerable<TResult> SelectMany<TSource, TResult>(this IObservableEnumerable<TSource> source, Func<TSource, IEnumerable<TResult>> selector)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (selector == null) throw new ArgumentNullException(nameof(selector));
            return new ObservableEnumerableSelectMany<TSource, TResult>(source, selector);
        }

        public static IObservableEnumerable<T> Skip<T>(this IObservableEnumerable<T> source, int count)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            // Negative counts are clamped to 0, so Skip(-3) skips nothing.
            if (count < 0) count = 0;
            // int.MaxValue as the take count leaves the number of returned items effectively
            // unbounded.
            return ObservableEnumerableSkipTake<T>.New(source, count, int.MaxValue);
        }

        public static IObservableEnumerable<T> Take<T>(this IObservableEnumerable<T> source, int count)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            // A negative count becomes 0, which takes no items.
            if (count < 0) count = 0;
            return ObservableEnumerableSkipTake<T>.New(source, 0, count);
        }

        /// <summary>
        /// Secondary keys go through the ordered source's CreateOrderedEnumerable; the false flag
        /// requests ascending order.
        /// </summary>
        public static IOrderedObservableEnumerable<T> ThenBy<T, TKey>(this IOrderedObservableEnumerable<T> source, Func<T, TKey> keySelector, IComparer<TKey> comparer = null)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));
            comparer = comparer ?? Comparer<TKey>.Default;
            return source.CreateOrderedEnumerable(keySelector, comparer, false);
        }

        /// <summary>
        /// Unlike OrderByDescending, the comparer is not reversed here; descending order is
        /// requested by the true flag instead.
        /// </summary>
        public static IOrderedObservableEnumerable<T> ThenByDescending<T, TKey>(this IOrderedObservableEnumerable<T> source, Func<T, TKey> keySelector,
            IComparer<TKey> comparer = null)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));
            comparer = comparer ?? Comparer<TKey>.Default;
            return source.CreateOrderedEnumerable(keySelector, comparer, true);
        }

        /// <summary>
        /// Builds a lookup whose elements are the source items themselves, via Identity.
        /// </summary>
        public static IObservableLookup<TKey, TSource> ToLookup<TSource, TKey>(this IObservableEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer = null)
        {
            return ToLookup(source, keySelector, Identity, comparer);
        }

        /// <summary>
        /// Backed by the same ObservableEnumerableGroupBy class as GroupBy, returned through its
        /// lookup interface.
        /// </summary>
        public static IObservableLookup<TKey, TElement> ToLookup<TSource, TKey, TElement>(this IObservableEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector, IEqualityComparer<TKey> comparer = null)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));
            if (elementSelector == null) throw new ArgumentNullException(nameof(elementSelector));
            return new ObservableEnumerableGroupBy<TSource, TKey, TElement>(source, keySelector, elementSelector, comparer);
        }

        /// <summary>
        /// The selector maps each item to an IObservableValue wrapper; the tracking operator
        /// receives both the source and that selector.
        /// </summary>
        public static IObservableEnumerable<T> Track<T, TWrapper>(this IObservableEnumerable<T> source, Func<T, TWrapper> selector)
            where TWrapper : IObservableValue
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (selector == null) throw new ArgumentNullException(nameof(selector));
            return new Track<T, TWrapper>(source, selector);
        }

        /// <summary>
        /// For items that are themselves IObservableValue, each item serves as its own wrapper.
        /// </summary>
        public static IObservableEnumerable<T> Track<T>(this IObservableEnumerable<T> source) where T : IObservableValue
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return new Track<T, T>(source, Identity);
        }

        /// <summary>
        /// The property-chain expression is parsed only once, here. builder.Create then builds a
        /// PropertyChain for each item, and Track watches those chains.
        /// </summary>
        public static IObservableEnumerable<T> TrackProperties<T, TProperty>(this IObservableEnumerable<T> source, Expression<Func<T, TProperty>> propertyChain)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (propertyChain == null) throw new ArgumentNullException(nameof(propertyChain));
            var builder = new PropertyChainBuilder<TProperty>().Parse(propertyChain);
            return new Track<T, PropertyChain<TProperty>>(source, item => builder.Create(item));
        }

        /// <summary>
        /// Live filter over the source; ObservableEnumerableWhere&lt;T&gt; applies the predicate.
        /// </summary>
        public static IObservableEnumerable<T> Where<T>(this IObservableEnumerable<T> source, Func<T, bool> predicate)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            return new ObservableEnumerableWhere<T>(source, predicate);
        }
    }
}

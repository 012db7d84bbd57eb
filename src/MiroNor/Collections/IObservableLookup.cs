/*
 * Describes an observable enumerable of observable groupings that is also an ILookup. Its indexer,
 * Count and enumerator are redeclared to return observable groupings. TryGet returns a grouping
 * for a key through an out parameter, with a success flag.
 */
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Collections {
	/// <summary>
	/// 観測可能な Lookup のインターフェースです。
	/// </summary>
	public interface IObservableLookup<TKey, TElement> : IObservableEnumerable<IObservableGrouping<TKey, TElement>>, ILookup<TKey, TElement> {
		new IObservableGrouping<TKey, TElement> this[TKey key] { get; }
		new int Count { get; }
		bool TryGet(TKey key, out IObservableGrouping<TKey, TElement> grouping);
		new IEnumerator<IObservableGrouping<TKey, TElement>> GetEnumerator();
	}

}

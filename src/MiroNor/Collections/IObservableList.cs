/*
 * Combines an observable collection with IList<T>, and redeclares the read-only indexer so it does
 * not clash with IList's indexer.
 */
using System.Collections;
using System.Collections.Generic;

namespace MiroNor.Collections {
	/// <summary>
	/// 観測可能なリストのインターフェースです。
	/// </summary>
	public interface IObservableList<T> : IObservableCollection<T>, IList<T> {
		new T this[int index] { get; }
	}
}

/*
 * Adds ICollection<T> to an observable enumerable, and redeclares Count so the two inherited Count
 * members do not clash.
 */
using System.Collections;
using System.Collections.Generic;

namespace MiroNor.Collections {
	/// <summary>
	/// 観測可能なコレクションのインターフェースです。
	/// </summary>
	public interface IObservableCollection<T> : IObservableEnumerable<T>, ICollection<T> {
		new int Count { get; }
	}
}

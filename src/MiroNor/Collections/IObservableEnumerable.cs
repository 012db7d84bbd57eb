/*
 * Defines a read-only sequence that also offers an indexer and Count and exposes the standard
 * property-change and collection-change events.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MiroNor.Collections {
	/// <summary>
	/// 観測可能なコレクションのインターフェースです。
	/// </summary>
	public interface IObservableEnumerable<out T> : IEnumerable<T>, INotifyPropertyChanged, INotifyCollectionChanged {
		T this[int index] { get; }
		int Count { get; }
	}
}

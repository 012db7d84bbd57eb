using System;
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Collections {
	/// <summary>
	/// 観測可能な順序付きコレクションのインターフェースです。
	/// </summary>
	public interface IOrderedObservableEnumerable<T> : IObservableEnumerable<T>, IOrderedEnumerable<T> {
		/// <summary>
		/// 指定した式に従って後続の並べ替えを実行します。
		/// </summary>
		/// <remarks>
		/// このメソッドによって観測可能な新しいシーケンスが返されます。
		/// 新しいシーケンスには、古いシーケンスにはなかった新しいイベントが追加され、引き継がれた各イベントの送信者が新しい順列シーケンスによって置き換えられます。
		/// </remarks>
		new IOrderedObservableEnumerable<T> CreateOrderedEnumerable<TKey>(Func<T, TKey> secondaryKeySelector, IComparer<TKey> comparer, bool descending);
	}
}

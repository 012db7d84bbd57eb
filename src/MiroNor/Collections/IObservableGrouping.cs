using System.Linq;

namespace MiroNor.Collections {
	/// <summary>
	/// 観測可能なグループのインターフェースです。
	/// </summary>
	public interface IObservableGrouping<out TKey, TElement> : IObservableEnumerable<TElement>, IGrouping<TKey, TElement> {
	}
}

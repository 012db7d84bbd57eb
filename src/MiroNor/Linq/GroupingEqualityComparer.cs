using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Linq
{
  /// <summary>
  /// Two groupings are equal when their keys are equal and they hold equal elements in the same order.
  /// </summary>
  public sealed class GroupingEqualityComparer<TKey, TElement> : IEqualityComparer<IGrouping<TKey, TElement>>
  {
    public bool Equals(IGrouping<TKey, TElement> x, IGrouping<TKey, TElement> y)
    {
      if (ReferenceEquals(x, y))
        return true;
      if (x == null || y == null)
        return false;
      return EqualityComparer<TKey>.Default.Equals(x.Key, y.Key) && x.SequenceEqual(y);
    }

    public int GetHashCode(IGrouping<TKey, TElement> obj)
    {
      // Only the key is hashed. Equals needs equal keys first, so equal groupings get equal
      // hashes. A null grouping or null key hashes to 0.
      return obj == null || obj.Key == null ? 0 : obj.Key.GetHashCode();
    }
  }
}

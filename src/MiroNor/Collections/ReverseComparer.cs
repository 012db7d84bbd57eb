/*
 * Inverts an inner comparer by calling it with the arguments swapped, so Compare(1, 2) returns
 * what the inner comparer gives for Compare(2, 1).
 */
using System.Collections.Generic;

namespace MiroNor.Collections
{
  public sealed class ReverseComparer<T> : IComparer<T>
  {
    /// <summary>
    /// Read by ComparerExtensions.Reverse to undo a reversal instead of wrapping again.
    /// </summary>
    internal readonly IComparer<T> Inner;

    public ReverseComparer(IComparer<T> comparer)
    {
      if (comparer == null)
        throw new System.ArgumentNullException("comparer");
      Inner = comparer;
    }

    public static ReverseComparer<T> Default
    {
      get { return new ReverseComparer<T>(Comparer<T>.Default); }
    }

    #region IComparer<T>
    public int Compare(T x, T y)
    {
      return Inner.Compare(y, x);
    }
    #endregion IComparer<T>
  }
}

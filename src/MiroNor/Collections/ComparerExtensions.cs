/*
 * Gives any comparer a reversed view, and hands back the inner comparer when it is already a
 * ReverseComparer instead of stacking a second reversal.
 */
using System;
using System.Collections.Generic;

namespace MiroNor.Collections
{
  public static class ComparerExtensions
  {
    public static IComparer<T> Reverse<T>(this IComparer<T> comparer)
    {
      if (comparer == null)
        throw new ArgumentNullException("comparer");
      var reverse = comparer as ReverseComparer<T>;
      if (reverse != null)
        return reverse.Inner;
      return new ReverseComparer<T>(comparer);
    }
  }
}

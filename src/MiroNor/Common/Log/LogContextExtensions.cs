namespace MiroNor.Common.Log
{
  /// <summary>
  /// Convenience for ILogContext
  /// </summary>
  public static class LogContextExtensions
  {
    public static void LinkTo(this ILogContext from, ILogContext to)
    {
      // Only the target's Id is passed on.
      from.LinkTo(to.Id);
    }
  }
}

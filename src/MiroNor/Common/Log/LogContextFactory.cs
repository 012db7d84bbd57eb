namespace MiroNor.Common.Log
{
  /// <summary>
  /// Root factories start a new context hierarchy; child factories attach new contexts under an
  /// existing context.
  /// </summary>
  public static class LogContextFactory
  {
    /// <summary>
    /// New logcontext with a new parent chain.
    /// </summary>
    public static ILogContextFactory ForChild(ILogContext parentContext)
    {
      return new ChildLogContextFactory(parentContext);
    }

    /// <summary>
    /// New root.
    /// </summary>
    public static ILogContextFactory ForRoot()
    {
      return new RootLogContextFactory();
    }

    /// <summary>
    /// New root.
    /// </summary>
    public static ILogContextFactory ForRoot(string host)
    {
      return new RootLogContextFactory(host);
    }

    /// <summary>
    /// New root.
    /// </summary>
    public static ILogContextFactory ForRoot(ILogService logService)
    {
      return new RootLogContextFactory(logService);
    }

    /// <summary>
    /// New root.
    /// </summary>
    public static ILogContextFactory ForRoot(ILogService logService, IDiagnosticEvaluator diagnosticEvaluator)
    {
      return new RootLogContextFactory(logService, diagnosticEvaluator);
    }

    /// <summary>
    /// New root.
    /// </summary>
    public static ILogContextFactory ForRoot(ILogService logService, string host)
    {
      return new RootLogContextFactory(logService, host);
    }

    /// <summary>
    /// Create ignores module and title and always returns LogContext.Null, so contexts from this
    /// factory discard everything.
    /// </summary>
    private sealed class NullLogContextFactory : ILogContextFactory
    {
      public ILogContext Create(string module, string title)
      {
        return LogContext.Null;
      }
    }

    public static readonly ILogContextFactory Null = new NullLogContextFactory();
  }
}

/*
 * Gives each logging scope a fresh Guid and registers it with an ILogService, either as a root
 * carrying host and app id or as a child pointing at its parent's Id. Children inherit the
 * parent's service, host, app id and evaluator creator, so a whole tree reports to one service.
 * Errors, warnings and events go straight to the service under this context's Id. Diagnostics are
 * sent only when this context's evaluator enables their message id, and collection arguments are
 * shortened to previews before formatting. Disposing or finalizing the context deregisters its Id.
 */
namespace MiroNor.Common.Log
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Text;
  using Annotations;

  /// <summary>
  /// Logcontext with a specified parent hierarchy.
  /// </summary>
  public sealed class LogContext : ILogContext
  {
    /// <summary>
    /// May be null (root session)
    /// </summary>
    private readonly ILogContext _parent;
    /// <summary>
    /// Kept so each child can build an evaluator for its own module name, which lets diagnostic
    /// switches differ per module within one tree.
    /// </summary>
    private readonly Func<string, IDiagnosticEvaluator> _diagnosticEvaluatorCreator;
    private readonly IDiagnosticEvaluator _diagnosticEvaluator;
    private readonly string _host;
    private readonly string _appId;
    private readonly ILogService _logService;

    public Guid Id { get; } = Guid.NewGuid();

    /// <summary>
    /// Uses whatever service LogService.Create finds registered; when none is registered, the
    /// context logs into LogService.Null and every call becomes a no-op.
    /// </summary>
    internal
    LogContext(
      string module,
      string title,
      string host,
      string appId,
      Func<string, IDiagnosticEvaluator> diagnosticEvaluatorCreator)
      : this(LogService.Create(), module, title, host, appId, diagnosticEvaluatorCreator) { }

    internal LogContext(
      [NotNull] ILogService logService,
      [NotNull] string module,
      [NotNull] string title,
      string host,
      string appId,
      [NotNull] Func<string, IDiagnosticEvaluator> diagnosticEvaluatorCreator)
    {

      _host = host;
      _appId = appId;
      _logService = logService;
      _diagnosticEvaluatorCreator = diagnosticEvaluatorCreator;
      _diagnosticEvaluator =
        _diagnosticEvaluatorCreator.Invoke(module);

      // Must run after _logService and _appId are assigned, because registration reads both.
      InitRoot(module, title);
    }

    /// <summary>
    /// Leaves _parent set only here; a root context keeps it null.
    /// </summary>
    internal LogContext(
      [NotNull] string module,
      [NotNull] string title,
      [NotNull] LogContext parentContext)
    {

      _parent = parentContext;
      _host = parentContext._host;
      _appId = parentContext._appId;
      _logService = parentContext._logService;
      _diagnosticEvaluatorCreator = parentContext._diagnosticEvaluatorCreator;
      _diagnosticEvaluator =
        _diagnosticEvaluatorCreator.Invoke(module);

      // Registers against the parent's Id, so the service can rebuild the parent chain from these
      // calls.
      Init(module, title, parentContext.Id);
    }

    /// <summary>
    /// Covers contexts that are never disposed: their Id is still deregistered when the object is
    /// collected.
    /// </summary>
    ~LogContext()
    {
      Dispose(false);
    }

    public ILogContext CreateChild(string module, string title)
    {
      return new LogContext(module, title, this);
    }

    public ILogContextFactory ChildFactory
    {
      get { return LogContextFactory.ForChild(this); }
    }

    public void Log(Message message, IDictionary<string, object> parameters)
    {
      _logService.LogNow(Id, message, parameters);
    }

    public void LogError(int messageId, IDictionary<string, object> parameters)
    {
      Log(Message.Error(messageId), parameters);
    }

    public void LogWarning(int messageId, IDictionary<string, object> parameters)
    {
      Log(Message.Warning(messageId), parameters);
    }

    public void LogEvent(int messageId, IDictionary<string, object> parameters)
    {
      Log(Message.Event(messageId), parameters);
    }

    /// <summary>
    /// The enabled check runs before Format, so a disabled id never pays for string formatting or
    /// collection previews. The message is sent with null parameters; the text travels in
    /// FormattedMessage.
    /// </summary>
    public void LogDiagnostics(int messageId, string format, params object[] data)
    {
      if (IsDiagnosticEnabled(messageId))
      {
        _logService.LogNow
          (Id,
          new DiagnosticMessage{
            Id = messageId,
            FormattedMessage = Format(format, data)},
          null);
      }
    }

    public bool IsDiagnosticEnabled(int messageId)
    {
      // An evaluator that has no answer for an id (null) counts as disabled.
      return _diagnosticEvaluator.IsEnabled(messageId) ?? false;
    }

    public void LinkTo(Guid contextId)
    {
      _logService.ContextLink(Id, contextId);
    }

    public static readonly ILogContext Null = new NullLogContext();

    private readonly Flag _isDisposed = new Flag();

    /// <summary>
    /// The Flag lets only the first call through, so repeated Dispose calls deregister once and
    /// finalization is suppressed once.
    /// </summary>
    public void Dispose()
    {
      if (!_isDisposed.TrySet())
      {
        return;
      }

      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool isDisposing)
    {
      _logService?.ContextDeregister(Id);
    }

    private void Init(string module, string title, Guid parentContext)
    {
      _logService.ContextRegister(Id, _appId, module, title, parentContext);
    }

    private void InitRoot(string module, string title)
    {
      _logService.ContextRootRegister(Id, _appId, module, title, _host);
    }

    /// <summary>
    /// Collection arguments are replaced inside the caller's array itself, then formatted with the
    /// invariant culture. A null array becomes empty, so a format with no placeholders still works.
    /// </summary>
    private static string Format(string format, object[] parameters)
    {
      if (parameters == null)
      {
        parameters = new object[0];
      }

      for (var i = 0; i < parameters.Length; i++)
      {
        parameters[i] = TryFormatCollection(parameters[i]);
      }

      return string.Format(CultureInfo.InvariantCulture, format, parameters);
    }

    private static object TryFormatCollection(object param)
    {
      if (!(param is ICollection collection))
      {
        return param;
      }

      if (collection is IDictionary dict)
      {
        return FormatDictionary(dict);
      }


      return FormatCollection(collection);
    }

    /// <summary>
    /// Shows at most three entries. For {"a":1,"b":2} the trailing ", " is cut, giving {"a":1,
    /// "b":2}. For five entries the loop stops after three and the text reads {...3 entries...,
    /// &lt;2 more items&gt;}. The StringBuilder itself is returned, and string.Format renders it
    /// through ToString.
    /// </summary>
    private static object FormatDictionary(IDictionary dict)
    {
      var count = dict.Count;

      if (count == 0)
      {
        return "{}";
      }

      var sb = new StringBuilder();

      sb.Append('{');
      var max = 0;
      foreach (DictionaryEntry kv in dict)
      {
        Append(sb, kv.Key);
        sb.Append(":");
        Append(sb, kv.Value);
        sb.Append(", ");

        if (++max >= 3)
        {
          break;
        }
      }

      // remove separator ", "
      if (max == count)
      {
        sb.Length -= ", ".Length;
      }
      else if (max == 3)
      {
        sb.Append('<');
        sb.Append(count - max);
        sb.Append(" more items>");
      }

      sb.Append('}');

      return sb;
    }

    /// <summary>
    /// Same three-item rule as dictionaries: [1,2,3] stays whole, while [1,2,3,4,5] becomes [1, 2,
    /// 3, &lt;2 more items&gt;].
    /// </summary>
    private static object FormatCollection(ICollection coll)
    {
      var count = coll.Count;

      if (count == 0)
      {
        return "[]";
      }

      var sb = new StringBuilder();

      sb.Append('[');
      var max = 0;
      foreach (var el in coll)
      {
        Append(sb, el);
        sb.Append(", ");

        if (++max == 3)
        {
          break;
        }
      }

      // remove separator ", "
      if (max == count)
      {
        sb.Length -= ", ".Length;
      }
      else if (max == 3)
      {
        sb.Append('<');
        sb.Append(count - max);
        sb.Append(" more items>");
      }

      sb.Append(']');


      return sb;
    }

    /// <summary>
    /// Strings are quoted, so "1" and 1 stay distinct. Other values are rendered with the invariant
    /// culture where they support it, so 1.5 always prints as 1.5.
    /// </summary>
    private static void Append(StringBuilder sb, object value)
    {
      if (value is string s)
      {
        sb.Append('"');
        sb.Append(s);
        sb.Append('"');
      }
      else if (value is IConvertible conv)
      {
        sb.Append(conv.ToString(CultureInfo.InvariantCulture));
      }
      else if (value is IFormattable f)
      {
        sb.Append(f.ToString("", CultureInfo.InvariantCulture));
      }
      else
      {
        sb.Append(value);
      }
    }

    /// <summary>
    /// Swallows every call and reports diagnostics as disabled. CreateChild hands back the shared
    /// Null instance instead of building a new object.
    /// </summary>
    private sealed class NullLogContext : ILogContext
    {
      public Guid Id => new Guid();

      public ILogContext CreateChild(string module, string title)
      {
        return Null;
      }

      public ILogContextFactory ChildFactory => LogContextFactory.Null;

      public void LogError(int messageId, IDictionary<string, object> parameters) { }

      public void LogWarning(int messageId, IDictionary<string, object> parameters) { }

      public void LogEvent(int messageId, IDictionary<string, object> parameters) { }

      public void LogDiagnostics(int messageId, string format, params object[] data) { }

      public bool IsDiagnosticEnabled(int messageId)
      {
        return false;
      }

      public void LinkTo(Guid contextTo) { }

      public void Dispose() { }
    }
  }
}

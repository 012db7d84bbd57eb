namespace MiroNor.Common.Log
{
  using System;
  using System.Diagnostics;
  using Annotations;
  using Collections;

  /// <summary>
  /// Extensions that allow for library based logging without exposing specifics of this logging framework.
  /// </summary>
  public static class GlobalLogging
  {
    public static void WarningLogProblem([NotNull] this ILogContext log, [NotNull] System.Collections.Generic.Dictionary<string, object> parameters)
    {
      try
      {
        log.LogWarning(10, parameters);
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine(ex);
      }
    }

    [NotNull]
    internal static ILogContext CreateChild([NotNull] this ILogContext parent, [NotNull] string title)
    {
      return parent.CreateChild(Module, title);
    }

    [NotNull]
    internal static ILogContext Create([NotNull] this ILogContextFactory logFactory, [NotNull] string title)
    {
      return logFactory.Create(Module, title);
    }

    public static bool IsEnabled(
      [NotNull] this ILogContext log,
      [NotNull] Action<ILogContext, string, object[]> diagMethod)
    {

      switch (diagMethod.Method.Name)
      {
        case nameof(Functional):
          return
            log.IsDiagnosticEnabled(100);
        case nameof(Detailed):
          return
            log.IsDiagnosticEnabled(101);
        case nameof(Verbose):
          return
            log.IsDiagnosticEnabled(102);
        case nameof(Debug):
          return false;
        case nameof(ConfigurationFunctional):
          return
            log.IsDiagnosticEnabled(105);
        case nameof(ConfigurationDetailed):
          return
            log.IsDiagnosticEnabled(106);
        case nameof(ConfigurationVerbose):
          return
            log.IsDiagnosticEnabled(107);
        case nameof(ConfigurationDebug):
          return false;
        case nameof(AccessFunctional):
          return
            log.IsDiagnosticEnabled(110);
        case nameof(AccessDetailed):
          return
            log.IsDiagnosticEnabled(111);
        case nameof(AccessVerbose):
          return
            log.IsDiagnosticEnabled(112);
        case nameof(AccessDebug):
          return false;
        case nameof(ScriptEvaluationFunctional):
          return
            log.IsDiagnosticEnabled(115);
        case nameof(ScriptEvaluationDetailed):
          return
            log.IsDiagnosticEnabled(116);
        case nameof(ScriptEvaluationVerbose):
          return
            log.IsDiagnosticEnabled(117);
        case nameof(ScriptEvaluationDebug):
          return false;
        case nameof(ScriptOutputFunctional):
          return
            log.IsDiagnosticEnabled(120);
        case nameof(ScriptOutputDetailed):
          return
            log.IsDiagnosticEnabled(121);
        case nameof(ScriptOutputVerbose):
          return
            log.IsDiagnosticEnabled(122);
        case nameof(ScriptOutputDebug):
          return false;
        default:
          throw new InvalidOperationException(
            "Only the diagnostic methods of this class are supported.");
      }
    }

    public static void
    ErrorCaughtException(
      [NotNull] this ILogContext log,
      Exception exception,
      string operation = "n.a.")
    {

      log.LogError
      (100,
        new ListDictionary<string, object>{
          ["operation"] = operation,
          ["message"] = exception.Message,
          ["details"] = exception.ToString()});
    }

    public static void
    WarnCaughtException(
        [NotNull] this ILogContext log,
        Exception exception,
        string operation = "n.a.")
    {

      log.LogWarning
      (101,
        new ListDictionary<string, object>{
          ["operation"] = operation,
          ["message"] = exception.Message,
          ["details"] = exception.ToString()});
    }

    public static void
    ErrorConfiguration(
        [NotNull] this ILogContext log,
        string settingOrParameter,
        object actual,
        string message,
        string area,
        Type expectedType = null)
    {

      log.LogError
      (102,
        new ListDictionary<string, object>{
          ["settingOrParameter"] = settingOrParameter,
          ["actual"] = actual,
          ["message"] = message,
          ["area"] = area,
          ["expectedType"] = expectedType,
          ["actualType"] = actual?.GetType()});
    }

    public static void
    WarnConfiguration(
        [NotNull] this ILogContext log,
        string settingOrParameter,
        object actual,
        string message,
        string area,
        Type expectedType = null)
    {

      log.LogWarning
      (103,
        new ListDictionary<string, object>{
          ["settingOrParameter"] = settingOrParameter,
          ["actual"] = actual,
          ["message"] = message,
          ["area"] = area,
          ["expectedType"] = expectedType,
          ["actualType"] = actual?.GetType()});
    }

    public static void
    ErrorServiceDegraded(
        [NotNull] this ILogContext log,
        string reason,
        string area = null,
        string state = null,
        string prevState = null)
    {

      log.LogError
      (104,
        new ListDictionary<string, object>{
          ["reason"] = reason,
          ["area"] = area,
          ["state"] = state,
          ["prevState"] = prevState});
    }

    public static void
    WarnServiceDegraded(
        [NotNull] this ILogContext log,
        string reason,
        string area = null,
        string state = null,
        string prevState = null)
    {

      log.LogWarning
      (105,
        new ListDictionary<string, object>{
          ["reason"] = reason,
          ["area"] = area,
          ["state"] = state,
          ["prevState"] = prevState});
    }

    public static void
        ErrorCaughtUnhandledException(
        [NotNull] this ILogContext log,
        Exception exception,
        string operation = "n.a.")
    {

      log.LogError
      (106,
        new ListDictionary<string, object>{
          ["operation"] = operation,
          ["message"] = exception.Message,
          ["details"] = exception.ToString()});
    }


    public static void Starting(
      [NotNull] this ILogContext log,
      string message = "n.a.")
    {

      log.LogEvent
      (107,
        new ListDictionary<string, object>{
          ["message"] = message});
    }

    public static void Started(
      [NotNull] this ILogContext log,
      string message = "n.a.")
    {

      log.LogEvent
      (108,
        new ListDictionary<string, object>{
          ["message"] = message});
    }

    public static void Initialized(
      [NotNull] this ILogContext log,
      string message = "n.a.")
    {

      log.LogEvent
      (109,
        new ListDictionary<string, object>{
          ["message"] = message});
    }

    public static void ConfigurationUpdated(
      [NotNull] this ILogContext log,
      string message = "n.a.")
    {

      log.LogEvent
      (110,
        new ListDictionary<string, object>{
          ["message"] = message});
    }

    public static void Stopping(
      [NotNull] this ILogContext log,
      string message = "n.a.")
    {

      log.LogEvent
      (111,
        new ListDictionary<string, object>{
          ["message"] = message});
    }

    public static void Stopped(
      [NotNull] this ILogContext log,
      string message = "n.a.")
    {

      log.LogEvent
      (112,
        new ListDictionary<string, object>{
          ["message"] = message});
    }

    [StringFormatMethod("format")]
    public static void Functional(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(100, format, args);
    }

    [StringFormatMethod("format")]
    public static void Detailed(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(101, format, args);
    }

    [StringFormatMethod("format")]
    public static void Verbose(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(102, format, args);
    }

#if DEBUG
#else
        [Conditional("DEBUG")]
#endif
    [StringFormatMethod("format")]
    public static void Debug([NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)

    {
      log.LogDiagnostics(103, format, args);
    }

    [StringFormatMethod("format")]
    public static void ConfigurationFunctional(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(
        105,
        format,
        args);
    }

    [StringFormatMethod("format")]
    public static void ConfigurationDetailed(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(
        106,
        format,
        args);
    }

    [StringFormatMethod("format")]
    public static void ConfigurationVerbose(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(
        107,
        format,
        args);
    }

#if DEBUG
#else
        [Conditional("DEBUG")]
#endif
    [StringFormatMethod("format")]
    public static void ConfigurationDebug(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(
        108,
        format,
        args);
    }

    [StringFormatMethod("format")]
    public static void AccessFunctional(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(
        110,
        format,
        args);
    }

    [StringFormatMethod("format")]
    public static void AccessDetailed(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(
        111,
        format,
        args);
    }

    [StringFormatMethod("format")]
    public static void AccessVerbose(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(
        112,
        format,
        args);
    }

#if DEBUG
#else
        [Conditional("DEBUG")]
#endif
    [StringFormatMethod("format")]
    public static void AccessDebug(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(
        113,
        format,
        args);
    }

    [StringFormatMethod("format")]
    public static void ScriptEvaluationFunctional(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(
        115,
        format,
        args);
    }

    [StringFormatMethod("format")]
    public static void ScriptEvaluationDetailed(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(
        116,
        format,
        args);
    }

    [StringFormatMethod("format")]
    public static void ScriptEvaluationVerbose(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(
        117,
        format,
        args);
    }

#if DEBUG
#else
        [Conditional("DEBUG")]
#endif
    [StringFormatMethod("format")]
    public static void ScriptEvaluationDebug(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {
      log.LogDiagnostics(
        118,
        format,
        args);
    }

    [StringFormatMethod("format")]
    public static void ScriptOutputFunctional(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(
        120,
        format,
        args);
    }

    [StringFormatMethod("format")]
    public static void ScriptOutputDetailed(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(
        121,
        format,
        args);
    }

    [StringFormatMethod("format")]
    public static void ScriptOutputVerbose(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(
        122,
        format,
        args);
    }

#if DEBUG
#else
        [Conditional("DEBUG")]
#endif
    [StringFormatMethod("format")]
    public static void ScriptOutputDebug(
      [NotNull] this ILogContext log,
      [NotNull] string format,
      [NotNull] params object[] args)
    {

      log.LogDiagnostics(
        123,
        format,
        args);
    }


    public static readonly string Module = "MiroNor.Common.Log";

  }
}

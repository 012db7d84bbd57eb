/*
 * Declares a disposable logging scope with a Guid identity. It can create child scopes, link to
 * another context by id, and write errors, warnings, events and formatted diagnostics keyed by
 * integer message ids.
 */
using System;
using System.Collections.Generic;

namespace MiroNor.Common.Log
{
   public interface ILogContext : IDisposable
   {
      Guid Id { get; }

      ILogContext CreateChild(string module, string title);

      ILogContextFactory? ChildFactory { get; }

      void LogError(int messageId, IDictionary<string, object?> parameters);

      void LogWarning(int messageId, IDictionary<string, object?> parameters);

      void LogEvent(int messageId, IDictionary<string, object?> parameters);

      void LogDiagnostics(int messageId, string format, params object[] data);

      bool IsDiagnosticEnabled(int messageId);

      void LinkTo(Guid contextId);
   }
}

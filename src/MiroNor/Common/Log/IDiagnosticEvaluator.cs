using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Log
{
   public interface IDiagnosticEvaluator
   {
      string? Module { get; }

      [CanBeNull]
      string? Extends { get; }

      /// <summary>
      /// Ids passed to IMutableDiagnosticEvaluator.Set lie strictly between FirstId and LastId.
      /// </summary>
      int FirstId { get; }
      int LastId { get; }

      /// <summary>
      /// Если <c>true</c> - диагностическое логирование включено для всех диагностических уровней, если <c>false</c> - выключено для всех,
      /// если <c>null</c> - выключено, но возможно включено для конкретных уровней.
      /// </summary>
      bool? EnableAll { get; }

      bool? EnableFunctional { get; }

      bool? EnableDetailed { get; }

      bool? EnableVerbose { get; }

      /// <summary>
      /// Returns null when this evaluator leaves the id undecided, like a null state from
      /// TryGetLevel.
      /// </summary>
      bool? IsEnabled(int id);

      IReadOnlyDictionary<int, bool> Levels { get; }

      /// <summary>
      /// Raised when the Levels map changes, so cached results from IsEnabled can be refreshed.
      /// </summary>
      event Action LevelsChanged;

      /// <param name="state">If returned value of this parameter eqauls <c>true</c>, so diagnostics for the level are enabled, if
      /// returns <c>false</c> - diagnostics for the level are disabled. If function returns <c>null</c> diagnostics for the level
      /// may be enabled by the evaluator.</param>
      /// <returns>True if the level is defined by the evaluator, otherwise, false.</returns>
      bool TryGetLevel(int level, out string? module, out string? name, out bool? state);
   }
}

/*
 * Makes the diagnostic evaluator's four enable flags writable and adds per-id enabling through a
 * nullable Set, plus Reset. It also exposes two further evaluators, Base and Configuration.
 */
namespace MiroNor.Common.Log
{
   public interface IMutableDiagnosticEvaluator : IDiagnosticEvaluator
   {
      new bool? EnableAll { get; set; }

      new bool? EnableFunctional { get; set; }

      new bool? EnableDetailed { get; set; }

      new bool? EnableVerbose { get; set; }

      IDiagnosticEvaluator? Base { get; }

      IDiagnosticEvaluator? Configuration { get; }

      /// <param name="id"><see cref="IDiagnosticEvaluator.FirstId"/> &lt; id &lt; <see cref="IDiagnosticEvaluator.LastId"/></param>
      void Set(int id, bool? enabled);

      void Reset();
   }
}

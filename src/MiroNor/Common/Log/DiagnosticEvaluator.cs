using System.Collections.Concurrent;
using System.Collections.Generic;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Log
{
    /// <summary>
    /// Process-wide registry of per-module evaluators plus global category flags. The Enable* flags
    /// hold explicit assignments, and the Configured* flags hold the last configured values.
    /// </summary>
    public static class DiagnosticEvaluator
    {
        [NotNull]
        private static readonly ConcurrentDictionary<string, IMutableDiagnosticEvaluator> Evaluators = new ConcurrentDictionary<string, IMutableDiagnosticEvaluator>();

        public static IEnumerable<string> LoadedModules => Evaluators.Keys; 

        public static bool? EnableAll { get; private set; }
        public static bool? EnableFunctional { get; private set; }
        public static bool? EnableDetailed { get; private set; }
        public static bool? EnableVerbose { get; private set; }

        public static bool? ConfiguredEnableAll { get; private set; }
        public static bool? ConfiguredEnableFunctional { get; private set; }
        public static bool? ConfiguredEnableDetailed { get; private set; }
        public static bool? ConfiguredEnableVerbose { get; private set; }

        [NotNull]
        public static IDiagnosticEvaluator GetOrCreate([NotNull] string moduleName)
        {
            return InternalGetOrCreate(moduleName);
        }

        [NotNull]
        private static IMutableDiagnosticEvaluator InternalGetOrCreate([NotNull] string moduleName)
        {
            // GetOrAdd may run the factory more than once under contention, but only one evaluator
            // per module is kept. GetOrCreate is handed down so that an Extends module resolves
            // through this same registry.
            return Evaluators.GetOrAdd(moduleName, (module) =>
            {
                var moduleEvaluator = new ModuleDiagnosticEvaluator(moduleName);
                var configEvaluator = new NullDiagnosticEvaluator(moduleName);
                return new ParentAwareMutableDiagnosticEvaluator(
                    new MutableDiagnosticEvaluator(moduleEvaluator, configEvaluator), GetOrCreate);
            });
        }

        public static void SetEnableAll(bool? isEnabled)
        {
            EnableAll = isEnabled;
        }

        /// <summary>
        /// Example: with both null, configuring true also sets EnableAll to true. After
        /// SetEnableAll(false) the two differ, so a later configured value only updates
        /// ConfiguredEnableAll.
        /// </summary>
        internal static void SetConfiguredEnableAll(bool? isEnabled)
        {
            // User assignment is still optional and may be applied at any point of time.
            // This allows to overwrite configured enforcements by explicit assignments,
            // but only as long as the explicit assignment hasn't been applied yet.
            if (ConfiguredEnableAll == EnableAll)
                EnableAll = isEnabled;
            ConfiguredEnableAll = isEnabled;
        }

        public static void SetEnableFunctional(bool? isEnabled)
        {
            EnableFunctional = isEnabled;
        }

        internal static void SetConfiguredEnableFunctional(bool? isEnabled)
        {
            // User assignment is still optional and may be applied at any point of time.
            // This allows to overwrite configured enforcements by explicit assignments,
            // but only as long as the explicit assignment hasn't been applied yet.
            if (ConfiguredEnableFunctional == EnableFunctional)
                EnableFunctional = isEnabled;
            ConfiguredEnableFunctional = isEnabled;
        }

        public static void SetEnableDetailed(bool? isEnabled)
        {
            EnableDetailed = isEnabled;
        }

        internal static void SetConfiguredEnableDetailed(bool? isEnabled)
        {
            // User assignment is still optional and may be applied at any point of time.
            // This allows to overwrite configured enforcements by explicit assignments,
            // but only as long as the explicit assignment hasn't been applied yet.
            if (ConfiguredEnableDetailed == EnableDetailed)
                EnableDetailed = isEnabled;
            ConfiguredEnableDetailed = isEnabled;
        }

        public static void SetEnableVerbose(bool? isEnabled)
        {
            EnableVerbose = isEnabled;
        }

        internal static void SetConfiguredEnableVerbose(bool? isEnabled)
        {
            // User assignment is still optional and may be applied at any point of time.
            // This allows to overwrite configured enforcements by explicit assignments,
            // but only as long as the explicit assignment hasn't been applied yet.
            if (ConfiguredEnableVerbose == EnableVerbose)
                EnableVerbose = isEnabled;
            ConfiguredEnableVerbose = isEnabled;
        }

        public static void SetEnableAll(string module, bool? isEnabled)
        {
            InternalGetOrCreate(module).EnableAll = isEnabled;
        }

        public static void SetEnableFunctional(string module, bool? isEnabled)
        {
            InternalGetOrCreate(module).EnableFunctional = isEnabled;
        }

        public static void SetEnableDetailed(string module, bool? isEnabled)
        {
            InternalGetOrCreate(module).EnableDetailed = isEnabled;
        }

        public static void SetEnableVerbose(string module, bool? isEnabled)
        {
            InternalGetOrCreate(module).EnableVerbose = isEnabled;
        }

        public static void SetDiagLevel(string module, int id, bool? enabled)
        {
            InternalGetOrCreate(module).Set(id, enabled);
        }

        /// <summary>
        /// Clears the explicit global flags and every module's flags and explicit levels. The
        /// Configured* values are left as they are.
        /// </summary>
        public static void ResetDiagLevels()
        {
            EnableAll = null;
            EnableDetailed = null;
            EnableFunctional = null;
            EnableVerbose = null;
            Evaluators.Values.ForEach(ev => ev.Reset());
        }

        /// <summary>
        /// The id's remainder modulo 5 picks its category: 0 is functional, 1 detailed and 2
        /// verbose. Remainders 3 and 4, and negative remainders, use only EnableAll. A set category
        /// flag wins over EnableAll; for example, id 17 gives 2 and reads EnableVerbose first.
        /// </summary>
        public static bool? IsEnforced(int id)
        {
            bool? singleEnableFlag = null;
            switch (id % 5)
            {
                case 0: singleEnableFlag = EnableFunctional; break;
                case 1: singleEnableFlag = EnableDetailed; break;
                case 2: singleEnableFlag = EnableVerbose; break;
            }
            return singleEnableFlag ?? EnableAll;
        }
    }

    internal static class DiagnosticEvaluatorExtensions
    {
        /// <summary>
        /// Uses the same id-to-category mapping as DiagnosticEvaluator.IsEnforced, applied to one
        /// evaluator's flags, so the two must stay in step.
        /// </summary>
        public static bool? IsEnforced(this IDiagnosticEvaluator @this, int id)
        {
            bool? singleEnableFlag = null;
            switch (id % 5)
            {
                case 0: singleEnableFlag = @this.EnableFunctional; break;
                case 1: singleEnableFlag = @this.EnableDetailed; break;
                case 2: singleEnableFlag = @this.EnableVerbose; break;
            }
            return singleEnableFlag ?? @this.EnableAll;
        }
    }
}

/*
 * Stands in where no diagnostic data exist: every lookup answers null or false, the category flags
 * are all null, and Levels is empty. DiagnosticEvaluator uses it as the configuration layer, and
 * the parent-aware evaluator uses it as the parent when no module is extended.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MiroNor.Common.Log
{
    public sealed class NullDiagnosticEvaluator : IDiagnosticEvaluator
    {
        public NullDiagnosticEvaluator(string module)
        {
            Module = module;
            // Levels is created empty and never filled here.
            Levels = new ConcurrentDictionary<int, bool>();
        }

        public string Module { get; }
        public string Extends { get { return null;} }
        public int FirstId { get { return -1; } }
        public int LastId { get { return -1; } }

        public bool? EnableAll { get { return null; } }
        public bool? EnableFunctional { get { return null; } }
        public bool? EnableDetailed { get { return null; } }
        public bool? EnableVerbose { get { return null; } }

        public IReadOnlyDictionary<int, bool> Levels { get; }

        public event Action LevelsChanged;

        public bool TryGetLevel(int level, out string module, out string name, out bool? state)
        {
            module = null;
            name = null;
            state = null;
            return false;
        }

        public bool? IsEnabled(int id)
        {
            return null;
        }
    }
}

/*
 * Adds inheritance to a mutable diagnostic evaluator. Settings, flags and events go straight to
 * the wrapped evaluator. A level the wrapped one doesn't know, with an id below FirstId, is looked
 * up in the evaluator of the module named by Extends. That parent is fetched once through the
 * delegate, which is DiagnosticEvaluator.GetOrCreate in the shown code, and then cached, so chains
 * of Extends resolve one module at a time.
 */
using System;
using System.Collections.Generic;

namespace MiroNor.Common.Log
{
    internal sealed class ParentAwareMutableDiagnosticEvaluator : IMutableDiagnosticEvaluator
    {
        private readonly IMutableDiagnosticEvaluator _wrapped;
        private readonly Func<string, IDiagnosticEvaluator> _getEvaluatorForModule;
        private IDiagnosticEvaluator _baseEvaluator;

        public string Module { get { return _wrapped.Module; } }
        public string Extends { get { return _wrapped.Extends; } }
        public int FirstId { get { return _wrapped.FirstId; } }
        public int LastId { get { return _wrapped.LastId; } }

        public bool? EnableAll
        {
            get { return _wrapped.EnableAll; }
            set { _wrapped.EnableAll = value; }
        }

        public bool? EnableFunctional
        {
            get { return _wrapped.EnableFunctional; }
            set { _wrapped.EnableFunctional = value; }
        }

        public bool? EnableDetailed
        {
            get { return _wrapped.EnableDetailed; }
            set { _wrapped.EnableDetailed = value; }
        }

        public bool? EnableVerbose
        {
            get { return _wrapped.EnableVerbose; }
            set { _wrapped.EnableVerbose = value; }
        }

        public IDiagnosticEvaluator Base { get { return _wrapped.Base; } }
        public IDiagnosticEvaluator Configuration { get { return _wrapped.Configuration; } }

        public IReadOnlyDictionary<int, bool> Levels { get { return _wrapped.Levels; } }

        public event Action LevelsChanged
        {
            add { _wrapped.LevelsChanged += value; }
            remove { _wrapped.LevelsChanged -= value; }
        }

        public ParentAwareMutableDiagnosticEvaluator(IMutableDiagnosticEvaluator wrapped, Func<string, IDiagnosticEvaluator> getEvaluatorForModule)
        {
            _wrapped = wrapped;
            _getEvaluatorForModule = getEvaluatorForModule;
        }

        public bool? IsEnabled(int id)
        {
            bool? enabled = _wrapped.IsEnabled(id);

            if (enabled.HasValue) return enabled;
            // Ids at or above FirstId belong to this module and get no fallback. With FirstId
            // 1000, an unknown id 1200 yields null, while id 500 is asked of the parent. A module
            // without definitions has FirstId 0, so no non-negative id ever falls back.
            if (id >= FirstId) return null;
            if (_baseEvaluator == null)
            {
                // A blank Extends gets a NullDiagnosticEvaluator, so the parent answers null and
                // the delegate is never called with an empty name.
                _baseEvaluator = String.IsNullOrWhiteSpace(_wrapped.Extends)
                    ? new NullDiagnosticEvaluator(_wrapped.Extends)
                    : _getEvaluatorForModule(_wrapped.Extends);
            }

            return _baseEvaluator.IsEnabled(id);
        }

        public bool TryGetLevel(int level, out string module, out string name, out bool? state)
        {
            if (_wrapped.TryGetLevel(level, out module, out name, out state)) return true;
            if (level >= FirstId) return false;

            if (_baseEvaluator == null)
            {
                _baseEvaluator = String.IsNullOrWhiteSpace(_wrapped.Extends)
                    ? new NullDiagnosticEvaluator(_wrapped.Extends)
                    : _getEvaluatorForModule(_wrapped.Extends);
            }

            bool? cascadingState;
            var result = _baseEvaluator.TryGetLevel(level, out module, out name, out cascadingState);

            // A state returned by the wrapped evaluator, such as an explicit setting here, wins
            // over the parent's; the parent supplies the module and name.
            if (!state.HasValue) state = cascadingState;
            return result;
        }

        public void Set(int id, bool? enabled)
        {
            _wrapped.Set(id, enabled);
        }

        public void Reset()
        {
            _wrapped.Reset();
        }
    }
}

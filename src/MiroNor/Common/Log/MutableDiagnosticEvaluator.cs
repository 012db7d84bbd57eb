/*
 * Layers run-time settings over a module's defined levels and a configuration evaluator. Per-level
 * state lives in two maps: explicit values set through Set, and a merged map built from module
 * defaults, then configuration, then explicit values. The merged map is rebuilt at construction,
 * on Reset, and whenever the configuration evaluator raises LevelsChanged.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Log
{
    internal sealed class MutableDiagnosticEvaluator : IMutableDiagnosticEvaluator
    {
        private Dictionary<int, bool> _levels;
        private readonly Dictionary<int, bool> _explicitLevels = new Dictionary<int, bool>();
        private readonly IDiagnosticEvaluator _moduleEvaluator;
        private readonly IDiagnosticEvaluator _configEvaluator;

        public string Module => _moduleEvaluator.Module;
        public string Extends => _moduleEvaluator.Extends;
        public int FirstId => _moduleEvaluator.FirstId;
        public int LastId => _moduleEvaluator.LastId;

        public bool? EnableAll { get; set; }
        public bool? EnableFunctional { get; set; }
        public bool? EnableDetailed { get; set; }
        public bool? EnableVerbose { get; set; }

        public IDiagnosticEvaluator Base => _moduleEvaluator;
        public IDiagnosticEvaluator Configuration => _configEvaluator;

        public IReadOnlyDictionary<int, bool> Levels => _levels.AsReadOnly();

        public event Action LevelsChanged;

        public MutableDiagnosticEvaluator([NotNull] ModuleDiagnosticEvaluator moduleEvaluator,
            [NotNull] IDiagnosticEvaluator configEvaluator)
        {
            _moduleEvaluator = moduleEvaluator;
            _configEvaluator = configEvaluator;
            SyncLevels();
            _configEvaluator.LevelsChanged += SyncLevels;
        }

        public bool? IsEnabled(int id)
        {
            bool enabled;
            if (_explicitLevels.TryGetValue(id, out enabled)) return enabled;
            // Order of precedence: an explicit per-id value, then this instance's category flags,
            // then the configuration's, then the global flags in DiagnosticEvaluator, then the
            // merged map. IsEnforced picks the flag by id % 5. For id 12, 12 % 5 = 2 selects
            // EnableVerbose, which falls back to EnableAll when it is null. Remainders 3 and 4 use
            // EnableAll only.
            bool? levelEnabled = this.IsEnforced(id) ?? _configEvaluator.IsEnforced(id) ?? DiagnosticEvaluator.IsEnforced(id);
            if (levelEnabled.HasValue) return levelEnabled;
            return !_levels.TryGetValue(id, out enabled) ? (bool?)null : enabled;
        }

        public bool TryGetLevel(int level, out string module, out string name, out bool? state)
        {
            bool enabled;
            bool success = _moduleEvaluator.TryGetLevel(level, out module, out name, out state);
            if (_explicitLevels.TryGetValue(level, out enabled))
            {
                // A value is explicitly stored in this evaluator, so override
                // whatever came from the module definition.
                state = enabled;
                return success;
            }
            // Without an explicit value, state is null, even when the module definition supplied a
            // default.
            state = null;
            return success;
        }
        public void Set(int id, bool? enabled)
        {
            if (enabled.HasValue)
            {
                _levels[id] = enabled.Value;
                _explicitLevels[id] = enabled.Value;
            }
            else if (_explicitLevels.Remove(id))
            {
                // Clearing a level that had an explicit value recomputes it from configuration,
                // then from the module default, and drops it when neither knows the id. Clearing a
                // level that had no explicit value leaves both maps unchanged.
                enabled = _configEvaluator.IsEnabled(id);
                if (enabled.HasValue) _levels[id] = enabled.Value;
                else
                {
                    enabled = _moduleEvaluator.IsEnabled(id);
                    if (enabled.HasValue) _levels[id] = enabled.Value;
                    else _levels.Remove(id);
                }
            }

            // Listeners are notified after every call, even one that changed nothing.
            var handler = LevelsChanged;
            if (handler != null) handler();
        }

        public void Reset()
        {
            EnableAll = null;
            EnableFunctional = null;
            EnableDetailed = null;
            EnableVerbose = null;
            _explicitLevels.Clear();
            SyncLevels();
        }

        private void SyncLevels()
        {
            var levels = _moduleEvaluator.Levels.ToDictionary();

            _configEvaluator.Levels.ForEach(diagLevel => levels[diagLevel.Key] = diagLevel.Value);
            _explicitLevels.ForEach(diagLevel => levels[diagLevel.Key] = diagLevel.Value);

            // A new dictionary replaces the old one rather than being edited in place.
            _levels = levels;
        }
    }
}

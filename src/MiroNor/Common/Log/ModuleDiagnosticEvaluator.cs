/*
 * Supplies a module's diagnostic levels as loaded from its log definitions: the id range, the
 * module it extends, and each level's default on or off state. It never enforces a category, as
 * all four Enable flags return null. Its data are fixed once the constructor has run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Log
{
    public sealed class ModuleDiagnosticEvaluator : IDiagnosticEvaluator
    {
        public string Module { get; private set; }
        public string Extends { get; private set; }
        public int FirstId { get; private set; }
        public int LastId { get; private set; }

        public bool? EnableAll { get { return null; } }
        public bool? EnableFunctional { get { return null; } }
        public bool? EnableDetailed { get { return null; } }
        public bool? EnableVerbose { get { return null; } }

        private readonly Dictionary<int, LogDefinitions.Diag> _levels;
        public IReadOnlyDictionary<int, bool> Levels { get; }

        public event Action LevelsChanged;

        public ModuleDiagnosticEvaluator(string module)
        {
            var definitions = LogDefinitions.TryLoadForModule(module);

            // With no definitions, the module claims every id from 0 up and knows no levels, so
            // lookups return null or false.
            if (definitions == null)
            {
                Module = module;
                Extends = null;
                FirstId = 0;
                LastId = int.MaxValue;
                Levels = new ConcurrentDictionary<int, bool>();
                _levels = new Dictionary<int, LogDefinitions.Diag>();
            }
            else
            {
                Module = definitions.Module;
                Extends = definitions.Extends;
                FirstId = definitions.FirstId;
                LastId = definitions.LastId;
                // Both maps are keyed by Diag.Id; ToDictionary throws ArgumentException if two
                // definitions share an id.
                Levels = definitions.Items.OfType<LogDefinitions.Diag>().ToDictionary(
                        diag => diag.Id,
                        diag => diag.DefaultEnabled)
                    .AsReadOnly();

                _levels = definitions.Items.OfType<LogDefinitions.Diag>().ToDictionary(diag => diag.Id,
                    diag => diag);
            }
        }

        public bool TryGetLevel(int level, out string module, out string name, out bool? state)
        {
            LogDefinitions.Diag diag;
            if (!_levels.TryGetValue(level, out diag))
            {
                module = null;
                name = null;
                state = null;
                return false;
            }
            module = Module;
            name = diag.Name;
            // State is the definition's default, not any setting applied later elsewhere.
            state = diag.DefaultEnabled;
            return true;
        }

        public bool? IsEnabled(int id)
        {
            bool enabled;

            // Null means the id isn't defined in this module, which lets callers fall back to
            // other layers.
            return Levels.TryGetValue(id, out enabled) ? enabled : (bool?) null;
        }
    }
}

/*
 * Expands templates by compiling them with TextFormatter and ExpressionCompiler, then supplying
 * each named parameter from a lookup function that falls back to a parent resolver's scope. A
 * value that is itself a string containing '{' is expanded in turn. A memo holds its raw text
 * first, so a name reached again during its own expansion gets that text instead of recursing
 * endlessly. Resolved names and values can be recorded in a caller's list, and any failure returns
 * the template unchanged.
 */
namespace MiroNor.Common.Text
{
    using System;
    using System.Collections.Generic;
    using Annotations;
    using Extensions;
    using Reflection;

    /// <summary>
    /// Manages the templates so types in labels and submisions could be templative
    /// </summary>
    public sealed class TemplateResolver : ITemplateResolver
    {
        private readonly Func<string, object> _getValue;
        private readonly ITemplateResolver _parent;

        public TemplateResolver([NotNull] Func<string, object> getValue, [CanBeNull] ITemplateResolver parent = null)
        {
            _getValue = getValue;
            _parent = parent;
        }

        [NotNull]
        string ITemplateResolver.SubstituteTemplate([NotNull] string template, [CanBeNull] List<KeyValuePair<string, object>> templates)
        {
            // Never skips this scope: every name is looked up here first, then in the parents.
            return SubstituteTemplate(template, AlwaysFalse, templates);
        }

        [NotNull]
        public string SubstituteTemplate([NotNull] string template, [CanBeNull] Func<string, bool> resolveOnParent = null, [CanBeNull] List<KeyValuePair<string, object>> templates = null)
        {
            resolveOnParent = resolveOnParent ?? AlwaysFalse;

            try
            {
                // A null lambda means there is nothing to compile, so the template comes back as
                // is. An exception here or in any nested expansion also returns the raw template.
                var lambda = TextFormatter.Build(template);
                if (lambda == null)
                    return template;
                
                var compiled = ExpressionCompiler.CompileWithNamedParams<string>(lambda);
                var paramList = new Dictionary<string, object>();
                lambda.Parameters.ForEach(p =>
                {
                    // Each top-level parameter starts with a fresh memo, so a name reached from
                    // two parameters is resolved separately for each.
                    paramList[p.Name] = RecursiveResolve(p.Name, resolveOnParent, new Dictionary<string, object>(), templates);
                });
                return compiled.Invoke(paramList);
            }
            catch
            {
                // just return the template
                return template;
            }
        }

        private bool AlwaysFalse(string field)
        {
            return false;
        }

        [CanBeNull]
        public object GetValue([NotNull] string name)
        {
            // Check to see if field is in this scope. If not, check parent scopes.
            return _getValue(name) ?? _parent?.GetValue(name);
        }

        private object RecursiveResolve([NotNull] string name, [NotNull] Func<string, bool> resolveOnParent, [NotNull] Dictionary<string, object> substitutions, [CanBeNull] List<KeyValuePair<string, object>> templates)
        {
            // A hit is either the finished value or, while that name is still being expanded
            // higher up, its raw template string.
            if (substitutions.TryGetValue(name, out object sub))
                return sub;

            // Get the substitution
            var substitution = 
                
                // either just searching in the parent
                resolveOnParent(name)
                ? _parent?.GetValue(name)

                // or search in the current and then the parent
                : GetValue(name);

            // Check if this substitution has other parameters, substitute them, too
            if (substitution is string substitutionStr && substitutionStr.IndexOf('{') >= 0)
            {
                // substitute templates before recursing further
                templates?.Add(new KeyValuePair<string, object>(name, substitutionStr));
                // Storing the raw string before recursing stops cycles. If a's value refers to a
                // again, the nested lookup finds this entry and gets the raw string back. The
                // templates list receives the raw template, not its expansion.
                substitutions[name] = substitutionStr;

                // recursive
                substitution = InternalSubstituteTemplate(substitutionStr, resolveOnParent, substitutions, templates);
            }
            else if (substitution == null)
            {
                // An unresolved name is put back in braces, so title becomes "{title}". It is
                // neither memoized nor recorded in templates.
                return $"{{{name}}}";
            }
            else
            {
                templates?.Add(new KeyValuePair<string, object>(name, substitution));
            }
            substitutions[name] = substitution;
            return substitution;
        }

        private string InternalSubstituteTemplate([NotNull] string template, [NotNull] Func<string, bool> resolveOnParent, [NotNull] Dictionary<string, object> substitutions, [CanBeNull] List<KeyValuePair<string, object>> templates)
        {
            // Same steps as SubstituteTemplate, but with the shared memo and no catch, so failures
            // reach the top-level call.
            var lambda = TextFormatter.Build(template);
            if (lambda == null)
                return template;

            var compiled = ExpressionCompiler.CompileWithNamedParams<string>(lambda);
            var paramList = new Dictionary<string, object>();
            lambda.Parameters.ForEach(p =>
            {
                paramList[p.Name] = RecursiveResolve(p.Name, resolveOnParent, substitutions, templates);
            });

            return compiled.Invoke(paramList);
        }
    }
}

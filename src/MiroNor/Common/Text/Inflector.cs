/*
 * Converts English words between singular and plural form using ordered ending rules. The static
 * constructor fills one rule list for each direction. ApplyRules walks a list from its end and
 * returns the first rule that matches, so rules registered later override earlier, more general
 * ones. Simple rules replace a literal ending; regex rules match a pattern anchored at the end of
 * the word; both ignore case. Words in the uncountable set come back unchanged.
 */
namespace MiroNor.Common.Text
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    using MiroNor.Common.Annotations;

    public static class Inflector
    {
        /// <summary>
        /// Singular-to-plural rules; the last added is tried first.
        /// </summary>
        private static readonly List<IRule> Plurals = new List<IRule>();

        private static readonly List<IRule> Singulars = new List<IRule>();

        private static readonly HashSet<string> Uncountables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        static Inflector()
        {
            // The most general rule is registered first, so it is tried last. Pluralizing appends
            // "s" to any word, and singularizing strips a trailing "s".
            AddSimple("", "s");

            // Overrides the fallback for words that already end in "s". Postfix and replacement
            // share one character, so nothing is removed or added and "cats" pluralizes to "cats".
            AddSimpleStoP("s", "s");

            AddSimplePtoS("news", "news");
            AddRegexStoP("([^af])fe", "$1ves");
            AddSimplePtoS("ves", "fe");
            AddSimplePtoS("aves", "ave");
            AddRegexPtoS("([ht]ive)s", "$1");
            // For example, "wolf" pluralizes to "wolves" and "wolves" singularizes back to "wolf".
            AddRegex("l|r", "f", "ves");
            AddRegex("[^aeiouy]|qu", "y", "ies");
            AddSimplePtoS("movies", "movie");

            AddRegex("buffal|ech|g|tomat", "o", "oes");
            AddRegex("m|l", "ouse", "ice");
            AddSimpleStoP("blouse", "blouses");

            AddRegex("octop|vir", "us", "i");
            AddRegex("alias|status", "", "es");
            AddRegex("i|t", "um", "a");
            AddRegex("analy|ba|cri|diagno|parenthe|progno|synop|the", "sis", "ses");
            AddRegex("ch|sh|ss|x", "", "es");

            AddRegex("ax|test", "is", "es");
            AddRegex("ind|vert", "ex", "ices");
            // Anchored at both start and end, so only the whole word "ox" becomes "oxen".
            AddRegexStoP("^(ox)", "$1en");
            AddRegexPtoS("^(ox)en", "$1");
            AddSimple("matrix", "matrices");
            AddSimple("quiz", "quizzes");

            AddSimple("bus", "buses");
            AddSimple("person", "people");
            AddSimple("man", "men");
            AddSimple("human", "humans");
            AddSimple("roman", "romans");
            AddSimple("hymen", "hymens");
            AddSimple("child", "children");
            AddSimple("sex", "sexes");

            AddSimple("move", "moves");
            AddSimple("craft", "craft");

            // The set ignores case, so "Sheep" and "SHEEP" are both returned unchanged.
            Uncountables = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "equipment",
                "information",
                "rice",
                "money",
                "species",
                "series",
                "fish",
                "sheep",
                "chassis"
            };
        }

        /// <summary>
        /// Registers a literal ending pair in both directions.
        /// </summary>
        private static void AddSimple(string singular, string plural)
        {
            AddSimpleStoP(singular, plural);
            AddSimplePtoS(plural, singular);
        }

        /// <summary>
        /// Builds a capture-group pattern for each direction, with the matching part kept through
        /// "$1". For example, ("i|t", "um", "a") maps "datum" to "data" and "data" back to "datum".
        /// </summary>
        private static void AddRegex(string capture, string singularPostfix, string pluralPostfix)
        {
            AddRegexStoP("(" + capture + ")" + singularPostfix, "$1" + pluralPostfix);
            AddRegexPtoS("(" + capture + ")" + pluralPostfix, "$1" + singularPostfix);
        }

        private static void AddSimpleStoP(string postfix, string replacement)
        {
            Plurals.Add(new SimpleRule(postfix, replacement));
        }

        private static void AddRegexStoP(string rule, string replacement)
        {
            Plurals.Add(new RegexRule(rule, replacement));
        }

        private static void AddSimplePtoS(string postfix, string replacement)
        {
            Singulars.Add(new SimpleRule(postfix, replacement));
        }

        private static void AddRegexPtoS(string rule, string replacement)
        {
            Singulars.Add(new RegexRule(rule, replacement));
        }

        public static string Pluralize(string word)
        {
            return ApplyRules(Plurals, word);
        }

        public static string Singularize(string word)
        {
            return ApplyRules(Singulars, word);
        }

        private static string ApplyRules(IList<IRule> rules, string word)
        {
            // Uncountable words are checked before any rule. A word that no rule matches is
            // returned as given.
            if (Uncountables.Contains(word))
            {
                return word;
            }

            // Apply the most recently added rules first.
            for (var i = rules.Count - 1; i >= 0; i--)
            {
                var rule = rules[i].Apply(word);

                if (rule != null)
                {
                    return rule;
                }
            }

            return word;
        }

        /// <summary>
        /// Stores only the part of the ending that differs. For ("person", "people") the shared
        /// start is "peop", so Apply drops 2 characters and appends "le": "salesperson" becomes
        /// "salespeople". The shared part keeps the input word's casing.
        /// </summary>
        private sealed class SimpleRule : IRule
        {
            private readonly string _postfix;

            private readonly string _replacement;

            private readonly int _lengthToReplace;

            public SimpleRule([NotNull] string postfix, [NotNull] string replacement)
            {
                var sizeOfSameEnding = GetOverlapLength(postfix, replacement);

                _postfix = postfix;
                _lengthToReplace = postfix.Length - sizeOfSameEnding;
                _replacement = replacement.Substring(sizeOfSameEnding);
            }

            /// <summary>
            /// Counts how many leading characters the two strings have in common, comparing from
            /// the start of both.
            /// </summary>
            private static int GetOverlapLength(
                [NotNull] string postfix,
                [NotNull] string replacement)
            {
                var maxLength = Math.Min(postfix.Length, replacement.Length);

                for (var i = 0; i < maxLength; i++)
                {
                    if (postfix[i] != replacement[i])
                    {
                        return i;
                    }
                }

                return maxLength;
            }

            public string Apply(string word)
            {
                // Returns null when the ending does not match, which tells ApplyRules to try the
                // next rule.
                return word.EndsWith(_postfix, StringComparison.OrdinalIgnoreCase)
                       ? word.Substring(0, word.Length - _lengthToReplace) + _replacement
                       : null;
            }
        }

        private sealed class RegexRule : IRule
        {
            private readonly Regex _regex;

            private readonly string _replacement;

            public RegexRule(string pattern, string replacement)
            {
                // The appended "$" anchors the pattern to the end of the word, so only the ending
                // is replaced.
                _regex = new Regex(pattern + "$", RegexOptions.IgnoreCase);
                _replacement = replacement;
            }

            public string Apply(string word)
            {
                return _regex.IsMatch(word)
                       ? _regex.Replace(word, _replacement)
                       : null;
            }
        }

        /// <summary>
        /// Both implementations return the rewritten word, or null when their ending does not
        /// match.
        /// </summary>
        private interface IRule
        {
            [NotNull]
            string Apply([NotNull] string word);
        }
    }
}

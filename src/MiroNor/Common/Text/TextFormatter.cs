/*
 * Compiles a format string with named placeholders into a LINQ expression tree that builds the
 * final string. A format may start with "$@", which first rewrites it so that braces outside valid
 * placeholders become literal text. The format is then split into tokens: escaped braces,
 * placeholders and plain text. ExtractParameterReferences creates one ParameterExpression per
 * distinct placeholder name. ConstructTextExpression walks the tokens by position and appends
 * literals and per-placeholder substitutions. TryParse reports invalid formats and
 * expression-building exceptions as failed MethodResult values, and Build wraps a successful
 * result in a LambdaExpression.
 */
using MiroNor.Common.Extensions;
using MiroNor.Common.Parameters;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;

namespace MiroNor.Common.Text
{
    /// <summary>
    /// Provides methods for formatting strings.
    /// </summary>
    public static class TextFormatter
    {
        /// <summary>
        /// Returns a lambda whose parameters are the distinct placeholder names in their order of
        /// first appearance.
        /// </summary>
        public static LambdaExpression Build(string format, IFormatProvider formatProvider = null)
        {
            var parsed = TryParse(format, formatProvider);

            // A Void result means there is nothing to substitute, so the lambda takes no
            // parameters and yields the format text as a literal.
            if (parsed.Equals((MethodResult<(Expression, IEnumerable<ParameterExpression>)>)MethodResult.Void))
            {
                return Expression.Lambda(
                    TextExpression.MakeString(
                        TextExpression.Literal(format)));
            }

            return Expression.Lambda(parsed.Value.Expression, parsed.Value.Parameters);
        }

        /// <summary>
        /// Parses the format specification into an expression which binds the supplied parameter values into a string constructed / formatted according to it.
        /// </summary>
        /// <param name="format">The format specification. Parameters substitutions are {&lt;type&gt;parameterName,$'regexFilter','whenNotNull','whenNull',alignment:format}.</param>
        /// <param name="formatProvider">The format provider used to format the parameters.</param>
        /// <returns>The string building expression and the parameters it requires, or the failure encountered while parsing.</returns>
        public static MethodResult<(Expression Expression, IEnumerable<ParameterExpression> Parameters)> TryParse(string format, IFormatProvider formatProvider = null)
        {
            var parsedFormatResult = ParseFormatString(format);

            if (!parsedFormatResult.IsSuccess)
            {
                return parsedFormatResult.Cast<(Expression, IEnumerable<ParameterExpression>)>();
            }

            // A successful parse without a match is the case where ParseFormatString found no
            // placeholders and no escaped braces.
            if (parsedFormatResult.Value == null)
            {
                return MethodResult.Void;
            }

            var parameters = new List<ParameterExpression>();
            // ToList forces the lazy iterator, which fills parameters as a side effect;
            // ConstructTextExpression needs that list complete before it resolves names.
            var parameterReferences = ExtractParameterReferences(parsedFormatResult.Value, parameters).ToList();

            // Expression construction can throw, for example when a regex filter pattern is
            // invalid; the catch turns the exception into a failed result.
            try
            {
                return (
                    Expression: TextExpression.MakeString(ConstructTextExpression(parsedFormatResult.Value, formatProvider, parameters, parameterReferences)),
                    Parameters: parameters);
            }
            catch (Exception e)
            {
                return MethodResult.Failure<(Expression, IEnumerable<ParameterExpression>)>(e);
            }

        }

        /// <summary>
        /// Matches optional leading whitespace followed by "$@", which marks a verbatim format.
        /// </summary>
        static readonly Regex VerbatimRegex =
            new Regex(@"^(\s*)\$@", RegexOptions.Compiled, TimeSpanExtensions.Seconds(2));

        public static string RewriteVerbatimFormat(string stringFormat)
        {
            var verbatimMatch = VerbatimRegex.Match(stringFormat);

            if (!verbatimMatch.Success)
            {
                return stringFormat;
            }

            int searchStart = verbatimMatch.Index + verbatimMatch.Length;

            var output = new StringBuilder(stringFormat.Length);
            var match = Regex.Match(stringFormat, searchStart);

            int ix = searchStart;

            while (match.Success)
            {
                if (match.Index >= ix)
                {
                    var text = stringFormat.Substring(ix, match.Index - ix);
                    output.Append(text.Replace("{", "{{").Replace("}", "}}"));
                }

                // A field whose trailing text is not valid formatting is escaped as a whole; "{x
                // y}" becomes "{{x y}}" because " y" does not match SplitFormatting.
                if (match.Groups["formatting"].Success && !SplitFormatting.IsMatch(match.Groups["formatting"].Value))
                {
                    output.Append(match.Value.Replace("{", "{{").Replace("}", "}}"));
                    ix = match.Index + match.Length;
                }
                else
                {
                    output.Append(match.Value);
                    ix = match.Index + match.Length;

                }
                match = match.NextMatch();
            }

            // Appends the text after the last field with its braces doubled; when nothing remains,
            // Substring returns an empty string.
            if (ix <= stringFormat.Length)
            {
                var text = stringFormat.Substring(ix);
                output.Append(text.Replace("{", "{{").Replace("}", "}}"));
            }

            return output.ToString();

        }

        /// <summary>
        /// Null or whitespace formats yield Void, as do formats that are only plain text.
        /// </summary>
        static MethodResult<Match> ParseFormatString(string format)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return MethodResult.Void;
            }

            format = RewriteVerbatimFormat(format);
            // The anchored pattern must cover the whole string with tokens. "{{" and "}}" are
            // tried before a field, so "{{x}}" reads as the escaped text "{x}". A lone brace, as
            // in "a{b", lands in danglingBraces and is rejected.
            var matchFormatString = ValidationRegex.Match(format);
            if (!matchFormatString.Success || matchFormatString.Groups["danglingBraces"].Success)
            {
                return MethodResult.Failure<Match>(
                    new Exception("Format string is invalid"));
            }

            // If there's no parameters and no escaped braces there's no work to do
            if (!matchFormatString.Groups["fieldSpec"].Success &&
                !matchFormatString.Groups["escapedEnd"].Success &&
                !matchFormatString.Groups["escapedStart"].Success)
            {
                return MethodResult.Void;
            }

            return matchFormatString;
        }

        /// <summary>
        /// Lazily yields one entry per field occurrence, including repeated names, and adds a
        /// parameter the first time each name is seen.
        /// </summary>
        static IEnumerable<(Capture Capture, string Param, string Formatting)> ExtractParameterReferences(
            Match parsedFormat,
            List<ParameterExpression> parameters)
        {
            if (!parsedFormat.Groups["fieldSpec"].Success)
            {
                yield break;
            }

            foreach (var capture in parsedFormat.Groups["fieldSpec"].Captures.OfType<Capture>())
            {
                var match = Regex.Match(capture.Value);

                var param = match.Groups["param"].Value;
                var formatting = match.Groups["formatting"].Value;

                // Only the first occurrence of a name sets its type. A later "{<int>n}" after
                // "{n}" still uses the object-typed parameter.
                if (parameters.All(p => p.Name != param))
                {
                    var type = typeof(object);
                    if (match.Groups["type"].Success)
                    {
                        var typeSpec = match.Groups["type"].Value.Trim('<', '>').ToLower();
                        switch (typeSpec)
                        {
                            case "int":
                                type = typeof(int);
                                break;
                            case "string":
                                type = typeof(string);
                                break;
                            case "float":
                            case "double":
                                type = typeof(double);
                                break;
                            case "time":
                            case "datetime":
                                type = typeof(DateTime);
                                break;
                            default:
                                // Any other type name is matched case-insensitively against
                                // ValueTypes and mapped to that value type's storage type; unknown
                                // names keep object.
                                if (Enum.TryParse<ValueTypes>(typeSpec, true, out var uo))
                                {
                                    var info = ValueTypeInfo.For(uo);
                                    type = info.StorageType;
                                }
                                break;
                        }

                    }

                    parameters.Add(Expression.Parameter(type, param));
                }

                yield return (capture, param, formatting);
            }
        }

        /// <summary>
        /// Rebuilds the output by walking the format from index 0 and consuming whichever token
        /// starts at the current index. Each token's capture is indexed by its start position.
        /// </summary>
        private static TextExpression ConstructTextExpression(
            Match parsedFormat,
            IFormatProvider formatProvider,
            IEnumerable<ParameterExpression> parameters,
            IEnumerable<(Capture Capture, string Param, string Formatting)> parameterReferences)
        {
            var startEscapes = new Dictionary<int, Capture>();
            var endEscapes = new Dictionary<int, Capture>();
            var fieldSpecs = new Dictionary<int, Capture>();
            var textLiterals = new Dictionary<int, Capture>();

            // Keyed by the Capture objects taken from the same Match, so a field found during the
            // walk maps back to its parsed reference. A field without an entry emits nothing but
            // is still skipped.
            var parameterReferenceLookup = parameterReferences.ToDictionary(e => e.Capture, e => e);

            if (parsedFormat.Groups["escapedStart"].Success)
            {
                parsedFormat.Groups["escapedStart"].Captures.OfType<Capture>().ForEach(c => startEscapes[c.Index] = c);
            }

            if (parsedFormat.Groups["escapedEnd"].Success)
            {
                parsedFormat.Groups["escapedEnd"].Captures.OfType<Capture>().ForEach(c => endEscapes[c.Index] = c);
            }

            if (parsedFormat.Groups["fieldSpec"].Success)
            {
                parsedFormat.Groups["fieldSpec"].Captures.OfType<Capture>().ForEach(c => fieldSpecs[c.Index] = c);
            }

            if (parsedFormat.Groups["text"].Success)
            {
                parsedFormat.Groups["text"].Captures.OfType<Capture>().ForEach(c => textLiterals[c.Index] = c);
            }

            var template = TextExpression.Literal("");

            // parsedFormat.Length is the whole rewritten format, because the validation pattern is
            // anchored at both ends.
            for (var ix = 0; ix < parsedFormat.Length;)
            {
                Capture match;
                if (startEscapes.TryGetValue(ix, out match))
                {
                    template = template.Append("{");
                    ix += match.Length;
                }
                else if (endEscapes.TryGetValue(ix, out match))
                {
                    template = template.Append("}");
                    ix += match.Length;
                }
                else if (fieldSpecs.TryGetValue(ix, out match))
                {

                    if (parameterReferenceLookup.TryGetValue(match, out var referenceInfo))
                    {
                        var paramExpression = parameters.First(p => p.Name == referenceInfo.Param);

                        Expression work = paramExpression;
                        // Order matters: the regex filter sees the raw value, format works on the
                        // filtered value, and alignment pads the formatted text.
                        var formatMatch = SplitFormatting.Match(referenceInfo.Formatting);
                        work = TryGetParameterMatch(formatMatch, work);
                        work = TryFormatParameter(formatMatch, work, formatProvider);
                        work = TryAlignParameter(formatMatch, work);

                        template = AppendParameter(template, formatMatch, paramExpression, work);
                    }

                    ix += match.Length;
                }
                else if (textLiterals.TryGetValue(ix, out match))
                {
                    template = template.Append(match.Value);
                    ix += match.Length;
                }
                else
                {
                    // Steps over any index where no token starts, so the loop always moves
                    // forward.
                    ix++;
                }

            }

            return template;
        }

        private static Expression TryGetParameterMatch(Match formatMatch, Expression param)
        {
            if (formatMatch.Groups["regExFilter"].Success)
            {
                var regExFilter = formatMatch.Groups["regExFilter"].Value;
                param = new RegexFilterExpression(param, new Regex(regExFilter));
            }

            return param;
        }

        private static Expression TryFormatParameter(Match formatMatch, Expression param, IFormatProvider formatProvider)
        {
            if (formatMatch.Groups["format"].Success)
            {
                var format = formatMatch.Groups["format"].Value;
                param = TextExpression.Format(param, format, formatProvider);
            }

            return param;
        }

        /// <summary>
        /// The width is the absolute value of the alignment and its sign is passed as a flag: ",-8"
        /// gives width 8 with false, ",8" gives width 8 with true. A non-integer alignment is
        /// ignored.
        /// </summary>
        private static Expression TryAlignParameter(Match formatMatch, Expression param)
        {
            if (formatMatch.Groups["align"].Success && int.TryParse(formatMatch.Groups["align"].Value, out var align))
            {

                return TextExpression.Align(param, Math.Abs(align), align >= 0);
            }

            return param;
        }

        /// <summary>
        /// Without a when-not-null text the substitute is appended directly. Otherwise the output
        /// picks between two literal-based alternatives at run time.
        /// </summary>
        private static TextExpression AppendParameter(
            TextExpression template,
            Match formatMatch,
            ParameterExpression param,
            Expression substitute)
        {
            if (!formatMatch.Groups["fmtWhenNotNull"].Success)
            {
                return template.Append(substitute);
            }

            var fmtWhenNull = TextExpression.Literal(formatMatch.Groups["fmtWhenNull"].Success ? formatMatch.Groups["fmtWhenNull"].Value : "");
            // Each "@" in the when-not-null text marks a spot for the substitute. "(@)" splits
            // into "(" and ")", giving "(" + value + ")"; "@-@" gives value + "-" + value.
            var fmtWhenNotNull = formatMatch.Groups["fmtWhenNotNull"].Value.Split('@');

            Expression notNullExpression = TextExpression.Literal(fmtWhenNotNull[0]);
            for (int ix = 1; ix < fmtWhenNotNull.Length; ix++)
            {
                notNullExpression = TextExpression.Concat(notNullExpression, substitute);
                if (fmtWhenNotNull[ix].Length > 0)
                {
                    notNullExpression = TextExpression.Concat(notNullExpression, TextExpression.Literal(fmtWhenNotNull[ix]));
                }
            }

            // The null test uses the raw parameter, not the filtered or formatted value. Strings
            // count as null when null or whitespace; other types only when null. A true test
            // selects the when-null text, which is empty if absent.
            var isStringExpr = Expression.TypeIs(param, typeof(string));
            var isNullExpr = Expression.Equal(param, Expression.Constant(null));
            var isStringAndNotNullOrWhiteSpaceExpr = Expression.Call(typeof(string).GetMethod("IsNullOrWhiteSpace"),
                Expression.Convert(param, typeof(string)));

            var testExpr = Expression.Condition(isStringExpr, isStringAndNotNullOrWhiteSpaceExpr, isNullExpr);

            return template.AppendConditional(testExpr, fmtWhenNull, notNullExpression);
        }

        /// <summary>
        /// Tokenizes an entire format. A field is a brace pair with no braces inside, and any other
        /// single brace is captured as dangling.
        /// </summary>
        private static readonly Regex ValidationRegex =
            new Regex(@"^((?<escapedStart>\{\{)|(?<escapedEnd>\}\})|(?<fieldSpec>\{[^}{]+\})|(?<text>[^}{]+)|(?<danglingBraces>[{}]))+$", RegexOptions.Compiled, TimeSpanExtensions.Seconds(2));

        /// <summary>
        /// Splits one field into an optional "&lt;type&gt;" prefix, a name free of whitespace,
        /// braces, commas, colons and double quotes, and the remaining formatting text.
        /// </summary>
        private static readonly Regex Regex =
            new Regex(@"\{(?<type>[<]([a-zA-Z]+)[>])?(?<param>[^\s}{,:\""]+)(?<formatting>[^}{]*)\}", RegexOptions.Compiled, TimeSpanExtensions.Seconds(2));

        /// <summary>
        /// The formatting parts must appear in this order, each optional: ",$'regex'",
        /// ",'whenNotNull'", ",'whenNull'", ",alignment", ":format". A single quoted text such as
        /// ",'[@]'" is read as whenNotNull. An empty string also matches.
        /// </summary>
        private static readonly Regex SplitFormatting =
            new Regex(@"^(,\$'(?<regExFilter>[^']*)')?(,'(?<fmtWhenNotNull>[^']*)')?(,'(?<fmtWhenNull>[^']*)')?(,(?<align>[^:]+))?(:(?<format>[^""]*))?$", RegexOptions.Compiled, TimeSpanExtensions.Seconds(2));


    }
}

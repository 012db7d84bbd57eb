// Stands in for System.UriTemplate (System.ServiceModel.Web, not served for .NET): a replacement written here
// from its callers (011 DefaultOperationDescriptorFactory, DefaultRequestBuilder, RequestDispatcher and the
// contracts' templates). A template is a path of '/'-separated segments, each a literal or a whole "{variable}",
// optionally followed by a query "?name={variable}&name=literal". Literal segments and literal query values
// compare case-insensitively; a trailing '/' is significant (RequestDispatcher retries with and without it).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace System
{
    /// <summary>A template of a relative address, used to match request addresses and to build them.</summary>
    public class UriTemplate
    {
        private readonly string _template;
        private readonly Part[] _segments;
        private readonly QueryPart[] _query;

        public UriTemplate(string template)
        {
            _template = template ?? throw new ArgumentNullException(nameof(template));

            int queryStart = template.IndexOf('?');
            string path = (queryStart < 0 ? template : template.Substring(0, queryStart)).TrimStart('/');
            string query = queryStart < 0 ? "" : template.Substring(queryStart + 1);

            _segments = path.Length == 0 ? new Part[0] : path.Split('/').Select(ParseSegment).ToArray();
            _query = query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(ParseQueryPart).ToArray();

            PathSegmentVariableNames = _segments.Where(s => s.Variable != null).Select(s => s.Variable).ToList().AsReadOnly();
            QueryValueVariableNames = _query.Where(q => q.Value.Variable != null).Select(q => q.Value.Variable).ToList().AsReadOnly();

            var duplicate = PathSegmentVariableNames.Concat(QueryValueVariableNames)
                .GroupBy(n => n, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);
            if (duplicate != null)
                throw new FormatException($"The variable '{duplicate.Key}' appears more than once in the template '{template}'.");
        }

        /// <summary>The names of the variables in the path, in order.</summary>
        public ReadOnlyCollection<string> PathSegmentVariableNames { get; }

        /// <summary>The names of the variables in the query, in order.</summary>
        public ReadOnlyCollection<string> QueryValueVariableNames { get; }

        /// <summary>
        /// Builds the address of this template under <paramref name="baseAddress" />, filling the variables with the
        /// (escaped) values of <paramref name="parameters" /> (names compare case-insensitively). Every path variable
        /// needs a value; a query variable without a value is left out.
        /// </summary>
        public Uri BindByName(Uri baseAddress, IDictionary<string, string> parameters)
        {
            if (baseAddress == null) throw new ArgumentNullException(nameof(baseAddress));
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (parameters != null)
            {
                foreach (var kvp in parameters)
                    values[kvp.Key] = kvp.Value;
            }

            var path = string.Join("/", _segments.Select(s =>
            {
                if (s.Variable == null)
                    return Uri.EscapeDataString(s.Literal);
                if (!values.TryGetValue(s.Variable, out var value) || string.IsNullOrEmpty(value))
                    throw new FormatException($"The path variable '{s.Variable}' of the template '{_template}' has no value.");
                return Uri.EscapeDataString(value);
            }));

            var query = new List<string>();
            foreach (var q in _query)
            {
                string value = q.Value.Literal;
                if (q.Value.Variable != null && !values.TryGetValue(q.Value.Variable, out value))
                    value = null;
                if (value != null)
                    query.Add(Uri.EscapeDataString(q.Name) + "=" + Uri.EscapeDataString(value));
            }

            var result = new StringBuilder(baseAddress.GetLeftPart(UriPartial.Path));
            if (_segments.Length > 0)
            {
                if (result[result.Length - 1] != '/')
                    result.Append('/');
                result.Append(path);
            }

            if (query.Count > 0)
                result.Append('?').Append(string.Join("&", query));

            return new Uri(result.ToString());
        }

        /// <summary>
        /// Matches <paramref name="candidate" /> against this template under <paramref name="baseAddress" /> (only
        /// the paths count, not scheme or host); returns null when it does not match. Query arguments that the
        /// template does not name are ignored; a query variable that the request lacks stays unbound.
        /// </summary>
        public UriTemplateMatch Match(Uri baseAddress, Uri candidate)
        {
            if (baseAddress == null) throw new ArgumentNullException(nameof(baseAddress));
            if (candidate == null) throw new ArgumentNullException(nameof(candidate));

            string basePath = baseAddress.AbsolutePath.TrimEnd('/');
            string candidatePath = candidate.AbsolutePath;
            if (!candidatePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                return null;

            string relative = candidatePath.Substring(basePath.Length);
            if (relative.Length > 0)
            {
                if (relative[0] != '/')
                    return null;
                relative = relative.Substring(1);
            }

            string[] segments = relative.Length == 0 ? new string[0] : relative.Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (segments.Length != _segments.Length)
                return null;

            var match = new UriTemplateMatch { RequestUri = candidate, Template = this };
            for (int i = 0; i < segments.Length; i++)
            {
                if (!_segments[i].Matches(segments[i]))
                    return null;
                if (_segments[i].Variable != null)
                    match.BoundVariables.Add(_segments[i].Variable, segments[i]);
            }

            var requestQuery = ParseRequestQuery(candidate.Query);
            foreach (var q in _query)
            {
                var value = requestQuery.FirstOrDefault(p => string.Equals(p.Key, q.Name, StringComparison.OrdinalIgnoreCase)).Value;
                if (q.Value.Variable == null)
                {
                    if (value == null || !q.Value.Matches(value))
                        return null;
                }
                else if (value != null)
                {
                    match.BoundVariables.Add(q.Value.Variable, value);
                }
            }

            return match;
        }

        /// <summary>The template as it was written.</summary>
        public override string ToString() => _template;

        /// <summary>
        /// Orders two templates that match the same address: the one with a literal at the first segment where they
        /// differ wins; then the one with more literal query values. Positive when this one wins, 0 for a tie.
        /// </summary>
        internal int CompareSpecificity(UriTemplate other)
        {
            for (int i = 0; i < Math.Min(_segments.Length, other._segments.Length); i++)
            {
                bool mine = _segments[i].Variable == null, theirs = other._segments[i].Variable == null;
                if (mine != theirs)
                    return mine ? 1 : -1;
            }

            return _query.Count(q => q.Value.Variable == null).CompareTo(other._query.Count(q => q.Value.Variable == null));
        }

        /// <summary>True when both templates match exactly the same addresses (variable names aside).</summary>
        internal bool IsEquivalentTo(UriTemplate other)
        {
            if (_segments.Length != other._segments.Length)
                return false;
            for (int i = 0; i < _segments.Length; i++)
            {
                if (!_segments[i].SameShapeAs(other._segments[i]))
                    return false;
            }

            var mine = _query.Where(q => q.Value.Variable == null).Select(q => q.Name.ToUpperInvariant() + "=" + q.Value.Literal.ToUpperInvariant());
            var theirs = other._query.Where(q => q.Value.Variable == null).Select(q => q.Name.ToUpperInvariant() + "=" + q.Value.Literal.ToUpperInvariant());
            return new HashSet<string>(mine).SetEquals(theirs);
        }

        private static List<KeyValuePair<string, string>> ParseRequestQuery(string query)
        {
            var result = new List<KeyValuePair<string, string>>();
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                result.Add(new KeyValuePair<string, string>(Unescape(name), Unescape(value)));
            }

            return result;
        }

        private static string Unescape(string value) => Uri.UnescapeDataString(value.Replace('+', ' '));

        private Part ParseSegment(string segment)
        {
            if (segment.Length > 2 && segment[0] == '{' && segment[segment.Length - 1] == '}'
                && segment.IndexOfAny(new[] { '{', '}' }, 1, segment.Length - 2) < 0)
                return new Part(null, segment.Substring(1, segment.Length - 2).Trim());
            if (segment.IndexOfAny(new[] { '{', '}' }) >= 0)
                throw new FormatException($"The segment '{segment}' of the template '{_template}' mixes a variable with other text.");
            return new Part(Uri.UnescapeDataString(segment), null);
        }

        private QueryPart ParseQueryPart(string pair)
        {
            int eq = pair.IndexOf('=');
            string name = eq < 0 ? pair : pair.Substring(0, eq);
            string value = eq < 0 ? "" : pair.Substring(eq + 1);
            if (name.IndexOfAny(new[] { '{', '}' }) >= 0)
                throw new FormatException($"The query name '{name}' of the template '{_template}' cannot be a variable.");
            return new QueryPart(Uri.UnescapeDataString(name), ParseSegment(value));
        }

        /// <summary>A literal or a variable (exactly one of the two is set).</summary>
        private sealed class Part
        {
            public Part(string literal, string variable)
            {
                Literal = literal;
                Variable = variable;
            }

            public string Literal { get; }
            public string Variable { get; }

            public bool Matches(string value)
                => Variable != null ? value.Length > 0 : string.Equals(Literal, value, StringComparison.OrdinalIgnoreCase);

            public bool SameShapeAs(Part other)
                => Variable != null ? other.Variable != null : other.Variable == null && Matches(other.Literal);
        }

        private sealed class QueryPart
        {
            public QueryPart(string name, Part value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; }
            public Part Value { get; }
        }
    }
}

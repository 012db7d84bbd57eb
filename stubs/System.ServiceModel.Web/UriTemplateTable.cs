// Stands in for System.UriTemplateTable (System.ServiceModel.Web, not served for .NET): a replacement written here
// from its caller (011 RequestDispatcher: one table per HTTP method, filled, made read-only, then matched).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace System
{
    /// <summary>A set of templates, each with its data, under one base address.</summary>
    public class UriTemplateTable
    {
        private IList<KeyValuePair<UriTemplate, object>> _pairs = new List<KeyValuePair<UriTemplate, object>>();

        public UriTemplateTable(Uri baseAddress)
        {
            BaseAddress = baseAddress ?? throw new ArgumentNullException(nameof(baseAddress));
        }

        public Uri BaseAddress { get; }

        /// <summary>The templates and their data; read-only after <see cref="MakeReadOnly" />.</summary>
        public IList<KeyValuePair<UriTemplate, object>> KeyValuePairs => _pairs;

        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// Freezes the table. Unless <paramref name="allowDuplicateEquivalentUriTemplates" />, two templates that match
        /// the same addresses are an error (<see cref="InvalidOperationException" />).
        /// </summary>
        public void MakeReadOnly(bool allowDuplicateEquivalentUriTemplates)
        {
            if (IsReadOnly)
                return;

            if (!allowDuplicateEquivalentUriTemplates)
            {
                for (int i = 0; i < _pairs.Count; i++)
                {
                    for (int j = i + 1; j < _pairs.Count; j++)
                    {
                        if (_pairs[i].Key.IsEquivalentTo(_pairs[j].Key))
                            throw new InvalidOperationException(
                                $"The templates '{_pairs[i].Key}' and '{_pairs[j].Key}' match the same addresses under '{BaseAddress}'.");
                    }
                }
            }

            _pairs = new ReadOnlyCollection<KeyValuePair<UriTemplate, object>>(_pairs.ToList());
            IsReadOnly = true;
        }

        /// <summary>
        /// The one best match of <paramref name="uri" /> (literal segments win over variables), or null when no
        /// template matches; two equally good matches are an error.
        /// </summary>
        public UriTemplateMatch MatchSingle(Uri uri)
        {
            UriTemplateMatch best = null;
            bool tie = false;
            foreach (var pair in _pairs)
            {
                var match = pair.Key.Match(BaseAddress, uri);
                if (match == null)
                    continue;

                match.Data = pair.Value;
                int order = best == null ? 1 : match.Template.CompareSpecificity(best.Template);
                if (order > 0)
                {
                    best = match;
                    tie = false;
                }
                else if (order == 0)
                {
                    tie = true;
                }
            }

            if (tie)
                throw new InvalidOperationException($"More than one template under '{BaseAddress}' matches '{uri}' equally well.");
            return best;
        }
    }
}

/*
 * Holds one text in several languages as a map from culture name to translation, with the
 * invariant culture's entry as the default. Reads walk a culture's parent chain to the nearest
 * stored entry. Writes fill in missing parent entries so that later reads find a fallback. Each
 * mutator checks a read-only flag and raises PropertyChanged for Text when the visible text may
 * change. The same map is written to and read from XML child elements, expanded into a new
 * instance by Format, and compared by content in Equals and GetHashCode.
 */
namespace MiroNor.Common.Text
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml.Linq;
    using Annotations;
    using Extensions;
    using Newtonsoft.Json;
    using Utils;

    [DataContract(Namespace = "")]
    [JsonConverter(typeof(MultiLingualTextConverter))]
    public sealed class MultiLingualText : IEnumerable, IFormattable, INotifyPropertyChanged, IEquatable<MultiLingualText>, IConvertible
    {
        /// <summary>
        /// Set only by the private constructor that AsReadOnly uses. The indexer setter, Add and
        /// Assign throw while it is true, and Clone and Format produce instances where it is false.
        /// </summary>
        private readonly bool _isReadOnly;

        private const string TextPropertyName = "Text";

        [DataMember]
        private readonly Dictionary<string, string> _translations = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        public const string TranslationElementName = "string";
        public const string CultureAttributeName = "lang";

        public event PropertyChangedEventHandler PropertyChanged;

        private MultiLingualText()
        { }

        public MultiLingualText(string defaultTranslation)
            : this()
        {
            if (defaultTranslation == null)
                throw new ArgumentNullException(nameof(defaultTranslation));
            this[CultureInfo.InvariantCulture] = defaultTranslation;
        }

        internal MultiLingualText(Dictionary<string, string> source)
            : this()
        {
            var translations = source?.Clone();
            _translations = translations ?? throw new ArgumentNullException(nameof(source));
        }

        private MultiLingualText(MultiLingualText source, bool isReadOnly)
            : this(source._translations)
        {
            _isReadOnly = isReadOnly;
        }

        public MultiLingualText AsReadOnly()
        {
            return _isReadOnly ? this : new MultiLingualText(this, true);
        }

        /// <summary>
        /// Replaces the whole map with the entries that toAssign enumerates, its invariant entry
        /// included. Parents are not filled in the way the indexer fills them, and one Text change
        /// event follows.
        /// </summary>
        public void Assign(MultiLingualText toAssign)
        {
            if (_isReadOnly)
                throw new InvalidOperationException("This MultiLingualText is readonly and cannot be modified!");
            _translations.Clear();
            foreach (KeyValuePair<string, string> kvp in toAssign)
                _translations.Add(kvp.Key, kvp.Value);
            InvokePropertyChanged(TextPropertyName);
        }

        public IEnumerable<string> Translations
        {
            get { return _translations.Keys.WhereNot(k => k.Length == 0); }
        }

        public string this[CultureInfo culture]
        {
            get
            {
                if (culture == null)
                    throw new ArgumentNullException(nameof(culture));
                // Example: with entries for the invariant culture and "de", a request for "de-AT"
                // checks "de-AT", then "de", and returns the "de" text. If no ancestor has an
                // entry, the walk ends at the root. If the root has no entry either, the first
                // stored entry stands in, and an empty map yields string.Empty.
                var firstAvailableCulture = FirstAvailableCulture(culture);

                if (!_translations.TryGetValue(firstAvailableCulture.Name, out string translation))
                    translation = _translations.Any() ? _translations.First().Value : string.Empty;

                return translation;
            }
            set
            {
                if (_isReadOnly)
                    throw new InvalidOperationException("This MultiLingualText is readonly and cannot be modified!");

                if (culture == null)
                    throw new ArgumentNullException(nameof(culture));
                _translations[culture.Name] = value ?? throw new ArgumentNullException(nameof(value));

                // Fills the parent chain recursively. Setting "de-AT" on an empty map also stores
                // the text under "de" and under the invariant culture, because each recursive call
                // finds its own parent missing. The root is its own parent, so the recursion stops
                // once the root's entry exists. Existing parent entries keep their text.
                if (!_translations.ContainsKey(culture.Parent.Name))
                    this[culture.Parent] = value;

                // Fires when the written culture is the current UI culture. It also fires when
                // that culture has no exact entry and so may now resolve through a fallback. Each
                // recursive parent write can fire it again.
                if (culture.Equals(CurrentCulture) || !_translations.ContainsKey(CurrentCulture.Name))
                    InvokePropertyChanged(TextPropertyName);
            }
        }

        public string Text
        {
            get { return this[CurrentCulture]; }
        }

        public string DefaultText
        {
            get { return this[CultureInfo.InvariantCulture]; }
        }

        public bool IsEmpty
        {
            // An empty map gives string.Empty for the invariant lookup, so it counts as empty. A
            // map holding only a whitespace default also counts as empty.
            get { return !Translations.Any() && string.IsNullOrWhiteSpace(this[CultureInfo.InvariantCulture]); }
        }

        public static CultureInfo CurrentCulture => CultureInfo.CurrentUICulture;

        /// <summary>
        /// Returns false and changes nothing when the exact culture name is already stored.
        /// Otherwise it writes through the indexer, which may also fill parents and raise
        /// PropertyChanged.
        /// </summary>
        public bool Add(CultureInfo culture, string translation)
        {
            if (_isReadOnly)
                throw new InvalidOperationException("This MultiLingualText is readonly and cannot be modified!");
            if (_translations.ContainsKey(culture.Name))
                return false;

            this[culture] = translation;
            return true;
        }

        public MultiLingualText Format(params object[] args)
        {
            return Format(null, args);
        }
        public MultiLingualText Format([CanBeNull] IFormatProvider formatProvider, params object[] args)
        {
            // The result is a new editable instance without subscribers. Its map is written
            // directly, so no parents are filled in and no events fire.
            var result = new MultiLingualText();
            foreach (var translation in _translations)
            {
                try
                {
                    var actualFormatProvider = formatProvider ?? CultureInfo.GetCultureInfo(translation.Key) ?? CultureInfo.InvariantCulture;
                    result._translations[translation.Key] = string.Format(actualFormatProvider, translation.Value, args);
                }
                catch
                {
                    // A format string that does not fit the arguments, or a key that is not a
                    // known culture name, throws here. That entry then keeps its unformatted text,
                    // and the other entries are still formatted.
                    result._translations[translation.Key] = translation.Value;
                }
            }

            return result;
        }

        private void InvokePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public CultureInfo FirstAvailableCulture(CultureInfo culture = null)
        {
            culture = culture ?? CurrentCulture;

            while (!_translations.ContainsKey(culture.Name))
            {
                // The root is its own parent, so the walk stops here and returns a culture that
                // may have no entry.
                if (ReferenceEquals(culture, culture.Parent))
                    return culture;
                culture = culture.Parent;
            }
            return culture;
        }

        public XElement ToXml(string elementName = "mlText")
        {
            if (string.IsNullOrEmpty(elementName))
                throw new ArgumentNullException(nameof(elementName));
            return new XElement(elementName, GetXmlChildren());
        }

        private IEnumerable<XElement> GetXmlChildren()
        {
            return _translations.Keys.OrderBy(cult => cult).Select(cult => GetXmlChild(cult));
        }

        private XElement GetXmlChild(string culture)
        {
            // Example: entries for the invariant culture "Hi" and "de" "Hallo" give a string
            // element holding Hi and a string element with lang de holding Hallo. XElement ignores
            // the null attribute.
            var langAttr = culture == "" ? null : new XAttribute(CultureAttributeName, culture);
            var translation = _translations[culture];
            var element = new XElement(TranslationElementName, langAttr)
            {
                Value = translation
            };
            return element;
        }

        public static MultiLingualText FromXml(XContainer element)
        {
            // Each child element becomes one entry, keyed by its lang attribute or by the
            // invariant key when it has none. Children that are blank after Reformat are dropped,
            // and the element names are not checked.
            var translations = element.Elements().Select(TryReadTranslation).Values().ToDictionary(StringComparer.InvariantCultureIgnoreCase);
            return new MultiLingualText(translations);
        }

        /// <summary>
        /// Consider using MultiLingualText.TryParse() instead, to avoid code bloat
        /// from exception catching.
        /// </summary>
        [Obsolete("Use TryParse method instead")]
        public static MultiLingualText FromXml(string xml)
        {
            // Treats the whole string as a plain default text when TryParse returns false.
            // Example: an empty mlText element parses but yields no translations, so the result
            // holds the markup itself as its text.
            return !TryParse(xml, out var result) ? new MultiLingualText(xml) : result;
        }

        public static bool TryParse(string text, out MultiLingualText result)
        {
            XElement element;
            try
            {
                element = XElement.Parse(text);
            }
            catch
            {
                // Something weird; try to go with the text alone.
                result = new MultiLingualText(text);
                return true;
            }

            try
            {
                result = FromXml(element);
                // Well-formed XML without a non-blank translation returns false, yet result still
                // holds the empty instance rather than null.
                return result._translations.Count != 0;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Remove indentation and trailing whitespace of lines, drop leading line feeds
        /// </summary>
        private static string Reformat(string text)
        {
            // hadText records that text has been seen, so line feeds are kept from then on.
            // pendingText records that the current line has text, so its whitespace is appended
            // provisionally. count holds how much whitespace follows the line's last
            // non-whitespace character.
            bool hadText = false, pendingText = false;
            var count = 0;
            var result = new StringBuilder(text.Length);
            // Example: "\n   Hello  \n   World" becomes "Hello\nWorld". The first line feed is
            // dropped, the indentation is skipped, and the two spaces after Hello are removed at
            // the next line feed. Whitespace after the last text stays when no line feed follows
            // it.
            foreach (var c in text)
            {
                if (c == '\n')
                {
                    try
                    {
                        // Before any text, a line feed discards the gathered output and is not
                        // appended. The finally block still resets the line state on this
                        // continue.
                        if (!hadText)
                        {
                            result.Clear();
                            continue;
                        }
                        // A carriage return before the line feed counts as trailing whitespace and
                        // is removed here as well.
                        result.Remove(result.Length - count, count);
                    }
                    finally
                    {
                        count = 0;
                        pendingText = false;
                    }
                }
                else if (char.IsWhiteSpace(c))
                {
                    if (!pendingText)
                        continue;
                    count++;
                }
                else
                {
                    count = 0;
                    hadText = pendingText = true;
                }
                result.Append(c);
            }
            return result.ToString();
        }

        private static Maybe<KeyValuePair<string, string>> TryReadTranslation(XElement child)
        {
            var langAttr = child.Attribute(CultureAttributeName);
            var culture = langAttr == null ? "" : langAttr.Value;
            var translation = Reformat(child.Value);
            if (string.IsNullOrEmpty(translation))
                return Maybe.Nothing;
            return MiroNor.Common.KeyValuePair.New(culture, translation);
        }

        /// <summary>
        /// The copy is editable even when this instance is read-only, and it has no PropertyChanged
        /// subscribers.
        /// </summary>
        public MultiLingualText Clone() => new MultiLingualText(_translations);

        public override string ToString()
        {
            return Text;
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // The format string is ignored. A CultureInfo provider selects the culture, and any
            // other provider falls back to Text.
            return formatProvider is CultureInfo ci ? this[ci] : ToString();
        }

        public static implicit operator string(MultiLingualText multiLingualText)
        {
            return multiLingualText?.Text;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _translations.GetEnumerator();
        }

        #region equals and hashcode

        public override bool Equals(object obj)
        {
            return Equals(obj as MultiLingualText);
        }
        public bool Equals(MultiLingualText other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Equal when both maps have the same count and every key is found in the other map,
            // through that map's own comparer, with an ordinally equal value.
            return _translations.Count == other._translations.Count
                && _translations.All(kvp => other._translations.TryGetValue(kvp.Key, out string trans) && kvp.Value.Equals(trans));
        }
        public override int GetHashCode()
        {
            // Adding the per-entry hashes makes the result independent of enumeration order, and
            // the case-insensitive key hash keeps case-only key differences from changing it.
            // unchecked lets the sum wrap.
            return _translations != null
                ? _translations.Aggregate(0, (h, kvp) => unchecked(h + (StringComparer.InvariantCultureIgnoreCase.GetHashCode(kvp.Key) ^ kvp.Value.GetHashCode())))
                : 0;
        }

        #endregion

        #region IConvertible members

        /// <summary>
        /// Of these conversions, only ToString and ToType to XElement succeed. Every other target
        /// throws NotSupportedException.
        /// </summary>
        TypeCode IConvertible.GetTypeCode()
        {
            return TypeCode.Object;
        }

        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            throw new NotSupportedException("Cannot convert MLText to boolean");
        }

        byte IConvertible.ToByte(IFormatProvider provider)
        {
            throw new NotSupportedException("Cannot convert MLText to byte");
        }

        char IConvertible.ToChar(IFormatProvider provider)
        {
            throw new NotSupportedException("Cannot convert MLText to char");
        }

        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            throw new NotSupportedException("Cannot convert MLText to datetime");
        }

        decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            throw new NotSupportedException("Cannot convert MLText to decimal");
        }

        double IConvertible.ToDouble(IFormatProvider provider)
        {
            throw new NotSupportedException("Cannot convert MLText to double");
        }

        short IConvertible.ToInt16(IFormatProvider provider)
        {
            throw new NotSupportedException("Cannot convert MLText to short");
        }

        int IConvertible.ToInt32(IFormatProvider provider)
        {
            throw new NotSupportedException("Cannot convert MLText to int");
        }

        long IConvertible.ToInt64(IFormatProvider provider)
        {
            throw new NotSupportedException("Cannot convert MLText to long");
        }

        sbyte IConvertible.ToSByte(IFormatProvider provider)
        {
            throw new NotSupportedException("Cannot convert MLText to sbyte");
        }

        float IConvertible.ToSingle(IFormatProvider provider)
        {
            throw new NotSupportedException("Cannot convert MLText to float");
        }

        string IConvertible.ToString(IFormatProvider provider)
        {
            return Text;
        }

        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            if (conversionType == typeof(XElement))
                return ToXml();

            throw new NotSupportedException($"Cannot convert MLText to {conversionType}");
        }

        ushort IConvertible.ToUInt16(IFormatProvider provider)
        {
            throw new NotSupportedException("Cannot convert MLText to ushort");
        }

        uint IConvertible.ToUInt32(IFormatProvider provider)
        {
            throw new NotSupportedException("Cannot convert MLText to uint");
        }

        ulong IConvertible.ToUInt64(IFormatProvider provider)
        {
            throw new NotSupportedException("Cannot convert MLText to ulong");
        }

        #endregion
    }
}

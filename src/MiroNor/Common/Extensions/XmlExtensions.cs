/*
 * Extension methods that read typed values from XElement attributes in two flavours. Most
 * overloads that take a default return it when the attribute is missing or its text won't parse,
 * while overloads without a default throw XmlException. Both flavours get their text from
 * GetStringAttribute and hand it to a TryParse-style routine or a caller's TryDelegate. Further
 * helpers read and write TypedValue attributes, optionally with a companion attribute naming the
 * value type. Others copy one element over another, serialize a node into a rewound MemoryStream,
 * and gather prefixed namespace declarations into a dictionary or XmlNamespaceManager. The
 * Obsolete node readers search descendant elements instead of attributes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Extensions
{
    public static class XmlExtensions
    {
        /// <summary>
        /// Passed to every Enum.TryParse here, so attribute text "yes" matches a member named Yes.
        /// </summary>
        private const bool IgnoreCase = true;

        /// <summary>
        /// The ContractAnnotation pair tells static analysis that the result can be null only when
        /// defaultValue is null.
        /// </summary>
        [CanBeNull, ContractAnnotation("defaultValue:null => CanBeNull"), ContractAnnotation("defaultValue:notnull => NotNull")]
        public static string GetStringAttribute([NotNull] this XElement element,
            [NotNull] XName attributeName, [CanBeNull] string defaultValue)
        {
            // Only a missing attribute yields defaultValue; a present but empty attribute returns
            // the empty string.
            return element.Attribute(attributeName)?.Value ?? defaultValue;
        }

        [NotNull]
        public static string GetStringAttribute([NotNull] this XElement element, [NotNull] XName attributeName)
        {
            var attribute = element.Attribute(attributeName);

            // The message embeds the whole element's XML, which identifies the element that lacks
            // the attribute.
            if (attribute is null)
            {
                throw new XmlException(
                    "attribute " + attributeName + " not found on element " + element);
            }
            return attribute.Value;
        }

        public static bool GetBoolAttribute([NotNull] this XElement element, [NotNull] XName attributeName, bool defaultValue)
        {
            // A missing attribute passes null, which bool.TryParse rejects, so the default comes
            // back. The text must be True or False in any letter case, so "1" or "yes" also gives
            // the default.
            if (!bool.TryParse(GetStringAttribute(element, attributeName, null), out var result))
            {
                return defaultValue;
            }
            return result;
        }

        /// <summary>
        ///     Throws an exception if the attribute in not present or can't be parsed
        /// </summary>
        public static bool GetBoolAttribute([NotNull] this XElement element, [NotNull] XName attributeName)
        {
            // A missing attribute throws from GetStringAttribute with a "not found" message before
            // any parsing happens.
            var value = GetStringAttribute(element, attributeName);
            if (bool.TryParse(value, out var result))
            {
                return result;
            }
            throw new XmlException(
                "attribute " + attributeName + " could not be parsed to a bool (" + value + ")");
        }

        public static int GetIntAttribute([NotNull] this XElement element, [NotNull] XName attributeName, int defaultValue)
        {
            // int.TryParse uses the current culture and integer style. "42" gives 42, while "4.2"
            // or an out-of-range "3000000000" falls back to defaultValue.
            if (!int.TryParse(GetStringAttribute(element, attributeName, null), out var result))
            {
                return defaultValue;
            }
            return result;
        }

        /// <summary>
        ///     Throws an exception if the attribute in not present or can't be parsed
        /// </summary>
        public static int GetIntAttribute([NotNull] this XElement element, [NotNull] XName attributeName)
        {
            var value = GetStringAttribute(element, attributeName);
            // Uses the same integer parsing as the defaulting overload, but a failure throws with
            // the offending text in the message.
            if (int.TryParse(value, out var result))
            {
                return result;
            }
            throw new XmlException(
                "attribute " + attributeName + " could not be parsed to an int (" + value + ")");
        }

        /// <summary>
        /// Chosen by overload resolution when the default is a long, as in GetIntAttribute("size",
        /// 0L); an int default picks the Int32 version instead.
        /// </summary>
        public static long GetIntAttribute([NotNull] this XElement element, [NotNull] XName attributeName, long defaultValue)
        {
            return element.GetInt64Attribute(attributeName, defaultValue);
        }

        public static long GetInt64Attribute([NotNull] this XElement element, [NotNull] XName attributeName, long defaultValue)
        {
            // Accepts the full Int64 range, so "3000000000" parses here where the Int32 reader
            // would fall back.
            if (!long.TryParse(GetStringAttribute(element, attributeName, null), out var result))
            {
                return defaultValue;
            }
            return result;
        }

        /// <summary>
        ///     Throws an exception if the attribute in not present or can't be parsed
        /// </summary>
        public static long GetInt64Attribute([NotNull] this XElement element, [NotNull] XName attributeName)
        {
            var value = GetStringAttribute(element, attributeName);
            if (long.TryParse(value, out var result))
            {
                return result;
            }
            throw new XmlException(
                "attribute " + attributeName + " could not be parsed to an Int64 (" + value + ")");
        }

        public static double GetDoubleAttribute([NotNull] this XElement element, [NotNull] XName attributeName, double defaultValue)
        {
            var value = GetStringAttribute(element, attributeName, null);
            if (!String.IsNullOrWhiteSpace(value))
            {
                // The invariant culture fixes the decimal separator as a dot, so "1.5" reads as
                // 1.5 whatever the machine's locale.
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            return defaultValue;
        }

        /// <summary>
        ///     Throws an exception if the attribute in not present or can't be parsed
        /// </summary>
        public static double GetDoubleAttribute([NotNull] this XElement element, [NotNull] XName attributeName)
        {
            var value = GetStringAttribute(element, attributeName);
            // Float plus AllowThousands under the invariant culture accepts "1,234.5" as 1234.5
            // and "1e3" as 1000.
            if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result))
            {
                return result;
            }
            throw new XmlException(
                "attribute " + attributeName + " could not be parsed to a double (" + value + ")");
        }

        public static decimal GetDecimalAttribute([NotNull] this XElement element, [NotNull] XName attributeName, decimal defaultValue)
        {
            var value = GetStringAttribute(element, attributeName, null);
            if (!String.IsNullOrWhiteSpace(value))
            {
                // Follows the same rule as the defaulting double reader: blank text gives the
                // default, while unparsable or out-of-range text throws from Convert.ToDecimal.
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            return defaultValue;
        }

        public static Guid GetGuidAttribute([NotNull] this XElement element, [NotNull] XName attributeName, Guid defaultValue)
        {
            // Guid.TryParse accepts the common layouts, with or without hyphens and with braces or
            // parentheses; anything else, or a missing attribute, gives the default.
            if (!Guid.TryParse(GetStringAttribute(element, attributeName, null), out var result))
            {
                return defaultValue;
            }
            return result;
        }

        public static Guid GetGuidAttribute([NotNull] this XElement element, [NotNull] XName attributeName)
        {
            var value = GetStringAttribute(element, attributeName);
            if (Guid.TryParse(value, out var result))
            {
                return result;
            }
            throw new XmlException(
                "attribute " + attributeName + " could not be parsed to a Guid (" + value + ")");
        }

        public static DateTime GetDateTimeAttribute([NotNull] this XElement element, [NotNull] XName attributeName, DateTime defaultValue)
        {
            // Parsing, and the UTC tagging of unspecified times, come from
            // TryParseDateTimeEnsureTimeZone, which is shared with the throwing overload.
            if (!TryParseDateTimeEnsureTimeZone(GetStringAttribute(element, attributeName, null), out var value))
            {
                return defaultValue;
            }
            return value;
        }

        /// <summary>
        ///     Throws an exception if the attribute in not present or can't be parsed
        /// </summary>
        public static DateTime GetDateTimeAttribute([NotNull] this XElement element, [NotNull] XName attributeName)
        {
            // This reads with a null default, so a missing attribute reaches the parse step. It
            // then throws the "could not be parsed" XmlException with empty parentheses rather
            // than a "not found" one.
            var value = GetStringAttribute(element, attributeName, null);
            if (TryParseDateTimeEnsureTimeZone(value, out var result))
            {
                return result;
            }
            throw new XmlException(
                "attribute " + attributeName + " could not be parsed to a DateTime (" + value + ")");
        }

        /// <summary>
        ///     Missing value or can't parse to enum results in default value
        /// </summary>
        public static TEnum GetEnumAttribute<TEnum>([NotNull] this XElement element, [NotNull] XName attributeName, TEnum defaultValue)
            where TEnum : struct
        {
            // Enum.TryParse also accepts numeric text such as "2" and comma-separated member
            // names, returning those values even if no single member is defined for them.
            if (!Enum.TryParse(GetStringAttribute(element, attributeName, null), IgnoreCase, out TEnum result))
            {
                return defaultValue;
            }
            return result;
        }

        /// <summary>
        ///     Missing value or can't parse to enum results in XmlException
        /// </summary>
        public static TEnum GetEnumAttribute<TEnum>([NotNull] this XElement element, [NotNull] string attributeName)
            where TEnum : struct
        {
            // The string name converts implicitly to XName, so it addresses an attribute with no
            // namespace.
            var value = GetStringAttribute(element, attributeName);
            if (Enum.TryParse(value, IgnoreCase, out TEnum result))
            {
                return result;
            }
            throw new XmlException(
                "attribute " + attributeName + " could not be parsed to a `" + typeof(TEnum) + "` (" + value + ")");
        }

        [ContractAnnotation("defaultValue:null => CanBeNull")]
        public static T GetAttribute<T>([NotNull] this XElement element, [NotNull] XName attributeName, [NotNull] TryDelegate<string, T> tryParse, T defaultValue)
        {
            // A missing attribute hands null to tryParse, so the delegate has to cope with null
            // input; whatever it reports as a failure yields defaultValue.
            var value = GetStringAttribute(element, attributeName, null);
            if (!tryParse(value, out var result))
            {
                return defaultValue;
            }
            return result;
        }

        /// <summary>
        ///     Missing value or can't parse results in exception
        /// </summary>
        public static T GetAttribute<T>([NotNull] this XElement element, [NotNull] XName attributeName, [NotNull] TryDelegate<string, T> tryParse)
        {
            // A missing attribute throws here before tryParse runs, so the delegate never sees
            // null in this overload.
            var value = GetStringAttribute(element, attributeName);
            if (tryParse(value, out var result))
            {
                return result;
            }
            throw new XmlException(
                "attribute " + attributeName + " could not be parsed to a " + typeof(T) + " (" + value + ")");
        }

        public static void CloneFrom(this XElement @this, XElement source)
        {
            // Copying an element onto itself is skipped, leaving it unchanged.
            if (@this == source)
            {
                return;
            }
            @this.Name = source.Name;
            // The source's nodes and attributes already have a parent, so LINQ to XML adds clones
            // of them. The source keeps its content, and later edits to either element don't
            // affect the other.
            @this.ReplaceAll(source.Nodes());
            @this.ReplaceAttributes(source.Attributes());
        }

        public static TypedValue GetTypedAttribute(this XElement element, string attribute, ValueTypes type, [CanBeNull] object defaultValue)
        {
            var attributeValue = element.GetStringAttribute(attribute, null);
            if (attributeValue != null)
            {
                // A present attribute, even an empty one, is parsed according to type; only a
                // missing one uses the default.
                return TypedValue.Parse(type, attributeValue);
            }

            // Without a defaultValue, the type's own default from ValueTypeInfo is wrapped
            // instead.
            return TypedValue.ForValue(defaultValue ?? ValueTypeInfo.For(type).Default, type);
        }

        public static TypedValue<TStorage> GetTypedAttribute<TStorage>(this XElement element, string attribute, ValueTypes type, TStorage defaultValue)
        {
            var attributeValue = element.GetStringAttribute(attribute, null);
            if (attributeValue != null)
            {
                // The explicit cast requires Parse to yield a TypedValue<TStorage> for this type,
                // so TStorage must agree with it.
                return (TypedValue<TStorage>)TypedValue.Parse(type, attributeValue);
            }

            // Boxing lets ?? apply to a generic TStorage. A non-nullable struct default is never
            // null once boxed, so the ValueTypeInfo fallback applies only to null references or
            // empty nullables.
            return (TypedValue<TStorage>)TypedValue.ForValue((object)defaultValue ?? ValueTypeInfo.For(type).Default, type);
        }

        public static TypedValue GetTypedAttribute(this XElement element, string attribute, string typeAttribute, [CanBeNull] object defaultValue)
        {
            var value = element.GetStringAttribute(attribute, null);
            // The value type comes from a second attribute; if that attribute is missing or names
            // no ValueTypes member, the value is treated as String.
            var type = element.GetEnumAttribute(typeAttribute, ValueTypes.String);

            if (value != null)
            {
                return TypedValue.Parse(type, value);
            }

            return TypedValue.ForValue(defaultValue ?? ValueTypeInfo.For(type).Default, type);
        }

        public static TypedValue<TStorage> GetTypedAttribute<TStorage>(this XElement element, string attribute, string typeAttribute, TStorage defaultValue)
        {
            var value = element.GetStringAttribute(attribute, null);
            var type = element.GetEnumAttribute(typeAttribute, ValueTypes.String);

            if (value != null)
            {
                return (TypedValue<TStorage>)TypedValue.Parse(type, value);
            }

            return (TypedValue<TStorage>)TypedValue.ForValue((object)defaultValue ?? ValueTypeInfo.For(type).Default, type);
        }

        public static void SetTypedAttribute(this XElement element, string attribute, TypedValue value)
        {
            // Null is written as the empty string because SetAttributeValue with null would remove
            // the attribute. Reading it back therefore parses the empty text rather than taking
            // the default.
            element.SetAttributeValue(attribute, value.Value?.ToString() ?? "");
        }

        public static void SetTypedAttribute(this XElement element, string attribute, string typeAttribute, TypedValue value)
        {
            // Writes the type name into typeAttribute, the layout that the GetTypedAttribute
            // overloads taking a typeAttribute read back.
            element.SetAttributeValue(typeAttribute, value.Type.ToString());
            element.SetAttributeValue(attribute, value.Value?.ToString() ?? "");
        }

        [Obsolete("this method is implemented too carelessly and will return a result you probably don't expect.")]
        [CanBeNull, ContractAnnotation("defaultValue:null => CanBeNull"), ContractAnnotation("defaultValue:notnull => NotNull")]
        public static string GetStringNode([NotNull] this XElement element,
            [NotNull] XName name, [CanBeNull] string defaultValue)
        {
            // Descendants searches every depth in document order, so the first match may be a
            // grandchild rather than a direct child, and Value concatenates all the text inside
            // it.
            var firstOrDefault = element.Descendants(name).FirstOrDefault();
            return firstOrDefault?.Value ?? defaultValue;
        }

        [Obsolete("this method is implemented too carelessly and will return a result you probably don't expect.")]
        [NotNull]
        public static string GetStringNode([NotNull] this XElement element, [NotNull] XName name)
        {
            var xElement = element.Descendants(name).FirstOrDefault();
            if (xElement is null)
            {
                throw new XmlException(
                    "node " + name + " not found on element " + element);
            }
            return xElement.Value;
        }

        ///<summary>
        ///  Missing value or can't parse to enum results in default value
        ///</summary>
        [Obsolete("Use GetEnumAttribute() instead.")]
        public static TEnum GetEnumNode<TEnum>([NotNull] this XElement element, [NotNull] XName name, TEnum defaultValue)
            where TEnum : struct
        {
            // Despite taking a node name, this reads an attribute named by name.LocalName and
            // drops any namespace.
            if (!Enum.TryParse(element.GetStringAttribute(name.LocalName, null), IgnoreCase, out TEnum result))
            {
                return defaultValue;
            }
            return result;
        }

        [Obsolete("this method is implemented too carelessly and will return a result you probably don't expect.")]
        [ContractAnnotation("defaultValue:null => CanBeNull")]
        public static T GetNode<T>([NotNull] this XElement element, [NotNull] XName nodeName, [NotNull] TryDelegate<string, T> tryParse, T defaultValue)
        {
            // A missing node passes null to tryParse, which then decides whether the default
            // applies.
            var value = element.GetStringNode(nodeName, null);
            if (!tryParse(value, out var result))
            {
                return defaultValue;
            }
            return result;
        }

        /// <summary>
        ///     Missing value or can't parse results in exception
        /// </summary>
        [Obsolete("this method is implemented too carelessly and will return a result you probably don't expect.")]
        public static T GetNode<T>([NotNull] this XElement element, [NotNull] XName nodeName, [NotNull] TryDelegate<string, T> tryParse)
        {
            // Unlike the defaulting overload, a missing node throws from GetStringNode with a "not
            // found" message.
            var value = element.GetStringNode(nodeName);
            if (tryParse(value, out var result))
            {
                return result;
            }
            throw new XmlException(
                "Node " + nodeName + " could not be parsed to a " + typeof(T) + " (" + value + ")");
        }

        [NotNull]
        public static string GetInnerText([NotNull] this XElement xml)
        {
            // Read moves onto the element's start tag, and ReadInnerXml then returns its content
            // markup without the element's own tags; for example, <a>x<b/></a> gives "x<b/>".
            using var xmlReader = xml.CreateReader();
            xmlReader.Read();
            return xmlReader.ReadInnerXml();
        }

        /// <summary>
        ///     No exception if attribute is not present
        /// </summary>
        [Obsolete("Use GetStringAttribute instead.")]
        [NotNull]
        public static string GetAttributeOrEmpty([NotNull] this XElement xml, [NotNull] string name)
        {
            // A missing attribute yields string.Empty, so the result is never null.
            return xml.GetStringAttribute(name, string.Empty);
        }

        [NotNull]
        public static Stream ToStream([NotNull] this XNode xml)
        {
            // The MemoryStream isn't disposed here; the caller owns it.
            var stream = new MemoryStream();
            // Disposing the writer flushes its buffered output into the stream before the position
            // is rewound.
            using (var writer = XmlWriter.Create(stream))
            {
                xml.WriteTo(writer);
            }
            // Rewinding lets the caller read the serialized XML from the first byte.
            stream.Position = 0;
            return stream;
        }

        [NotNull]
        public static XmlNamespaceManager GetNamespaceManager([CanBeNull] this XDocument @this, bool recursive = false)
        {
            var result = new XmlNamespaceManager(new NameTable());
            // A null document falls back to an empty dictionary. A document without a root yields
            // nothing, because EnumerateNamespaceDeclarations returns early on null.
            foreach (var ns in @this?.Root.GetNamespaceDeclarations(recursive) ?? new Dictionary<string, string>())
            {
                // Each prefix arrives only once, since GetNamespaceDeclarations has already
                // dropped repeated prefixes.
                result.AddNamespace(ns.Key, ns.Value);
            }
            return result;
        }

        [NotNull]
        public static IDictionary<string, string> GetNamespaceDeclarations([CanBeNull] this XElement @this, bool recursive = false)
        {
            var result = new Dictionary<string, string>();
            foreach (var ns in @this.EnumerateNamespaceDeclarations(recursive))
            {
                // The first declaration of a prefix wins. An element's own attributes are
                // enumerated before its children, so with root xmlns:a="u1" and child xmlns:a="u2"
                // the result maps a to u1.
                if (!result.ContainsKey(ns.Key))
                {
                    result.Add(ns.Key, ns.Value);
                }
            }

            return result;
        }

        [NotNull]
        public static IEnumerable<KeyValuePair<string, string>> EnumerateNamespaceDeclarations([CanBeNull] this XElement @this, bool recursive = false)
        {
            if (@this is null)
            {
                yield break;
            }

            // The default declaration xmlns="..." has the local name xmlns and is skipped. A
            // prefixed one such as xmlns:soap="..." has the local name soap and is yielded as the
            // pair (soap, namespace URI).
            var attributes = @this.Attributes().Where(a => a.IsNamespaceDeclaration && a.Name.LocalName != "xmlns");
            foreach (var attribute in attributes)
            {
                yield return new KeyValuePair<string, string>(attribute.Name.LocalName, attribute.Value);
            }

            // Without recursive, only this element's own declarations are returned, not those
            // declared on descendants.
            if (!recursive)
            {
                yield break;
            }

            if (!@this.HasElements)
            {
                yield break;
            }

            // Each child subtree is gathered through GetNamespaceDeclarations, which drops repeats
            // within that subtree. Repeats across siblings stay in this sequence until
            // GetNamespaceDeclarations filters them.
            foreach (var ns in @this.Elements().SelectMany(el => el.GetNamespaceDeclarations(true)))
            {
                yield return ns;
            }
        }

        private static bool TryParseDateTimeEnsureTimeZone(string sValue, out DateTime value)
        {
            // First tries the round-trip "O" layout. RoundtripKind keeps a trailing Z as Utc and
            // turns an offset into Local time, while text with neither stays Unspecified.
            if (!DateTime.TryParseExact(sValue, "O", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value))
            {
                // The fallback uses the current culture's formats, so the same text can parse
                // differently under different locales; null input fails both attempts.
                if (!DateTime.TryParse(sValue, out value))
                {
                    return false;
                }
            }

            // Unspecified times are relabelled as UTC without shifting the clock value, so 08:30
            // stays 08:30 but now counts as UTC. Local values are left as they are.
            if (value.Kind == DateTimeKind.Unspecified)
            {
                value = DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
            return true;
        }
    }
}

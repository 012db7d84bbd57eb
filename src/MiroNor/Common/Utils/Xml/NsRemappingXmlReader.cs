using System;
using System.Collections.Generic;
using System.Xml;

namespace MiroNor.Common.Utils.Xml
{
    /// <summary>
    /// Reads XML written by a DataContractSerializer with namespaces and type names brought up to date: namespaces are
    /// replaced as <c>namespaceMappings</c> say (old to new; "" for none), element names and the names in
    /// <c>xsi:type</c> attributes are passed through <c>typeMapper</c>.
    /// </summary>
    public sealed class NsRemappingXmlReader : XmlReader
    {
        private const string XmlnsNamespace = "http://www.w3.org/2000/xmlns/";
        private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        private readonly XmlReader _inner;
        private readonly Dictionary<string, string> _namespaceMappings = new Dictionary<string, string>();
        private readonly Func<string, string> _typeMapper;

        public NsRemappingXmlReader(XmlReader inner, KeyValuePair<string, string>[] namespaceMappings, Func<string, string> typeMapper)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
            foreach (var mapping in namespaceMappings ?? throw new ArgumentNullException(nameof(namespaceMappings)))
                _namespaceMappings.TryAdd(mapping.Key, mapping.Value);
            _typeMapper = typeMapper ?? (name => name);
        }

        private string MapNamespace(string ns) => ns != null && _namespaceMappings.TryGetValue(ns, out var mapped) ? mapped : ns;

        private string MapQualifiedName(string qualifiedName)
        {
            if (string.IsNullOrEmpty(qualifiedName))
                return qualifiedName;
            var separator = qualifiedName.IndexOf(':');
            return separator < 0
                ? _typeMapper(qualifiedName)
                : qualifiedName.Substring(0, separator + 1) + _typeMapper(qualifiedName.Substring(separator + 1));
        }

        private string MapAttributeValue(string localName, string ns, string value)
        {
            if (ns == XmlnsNamespace)
                return MapNamespace(value);
            if (ns == XsiNamespace && localName == "type")
                return MapQualifiedName(value);
            return value;
        }

        public override string LocalName => _inner.NodeType == XmlNodeType.Element || _inner.NodeType == XmlNodeType.EndElement
            ? _typeMapper(_inner.LocalName)
            : _inner.LocalName;

        public override string NamespaceURI => MapNamespace(_inner.NamespaceURI);

        public override string Value => _inner.NodeType == XmlNodeType.Attribute
            ? MapAttributeValue(_inner.LocalName, _inner.NamespaceURI, _inner.Value)
            : _inner.Value;

        public override int AttributeCount => _inner.AttributeCount;
        public override string BaseURI => _inner.BaseURI;
        public override int Depth => _inner.Depth;
        public override bool EOF => _inner.EOF;
        public override bool IsEmptyElement => _inner.IsEmptyElement;
        public override XmlNameTable NameTable => _inner.NameTable;
        public override XmlNodeType NodeType => _inner.NodeType;
        public override string Prefix => _inner.Prefix;
        public override ReadState ReadState => _inner.ReadState;

        public override string GetAttribute(int i) => _inner.GetAttribute(i);

        public override string GetAttribute(string name)
        {
            var value = _inner.GetAttribute(name);
            if (name == "xmlns" || name.StartsWith("xmlns:", StringComparison.Ordinal))
                return MapNamespace(value);
            return value;
        }

        public override string GetAttribute(string localName, string namespaceURI)
            => MapAttributeValue(localName, namespaceURI, _inner.GetAttribute(localName, namespaceURI));

        public override string LookupNamespace(string prefix) => MapNamespace(_inner.LookupNamespace(prefix));
        public override bool MoveToAttribute(string name) => _inner.MoveToAttribute(name);
        public override bool MoveToAttribute(string name, string ns) => _inner.MoveToAttribute(name, ns);
        public override void MoveToAttribute(int i) => _inner.MoveToAttribute(i);
        public override bool MoveToElement() => _inner.MoveToElement();
        public override bool MoveToFirstAttribute() => _inner.MoveToFirstAttribute();
        public override bool MoveToNextAttribute() => _inner.MoveToNextAttribute();
        public override bool Read() => _inner.Read();
        public override bool ReadAttributeValue() => _inner.ReadAttributeValue();
        public override void ResolveEntity() => _inner.ResolveEntity();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}

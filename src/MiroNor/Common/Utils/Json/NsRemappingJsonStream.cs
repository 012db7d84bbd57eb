using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace MiroNor.Common.Utils.Json
{
    /// <summary>
    /// Reads JSON written by a DataContractJsonSerializer with the type hints ("__type": "Name:Namespace") brought up to
    /// date: namespaces are replaced as <c>namespaceMappings</c> say (old to new; "" for none) and names are passed
    /// through <c>typeMapper</c>. The inner stream is read to its end at the first read.
    /// </summary>
    public sealed class NsRemappingJsonStream : Stream
    {
        // DataContractJsonSerializer writes "#Ns" for the namespace "http://schemas.datacontract.org/2004/07/Ns"
        private const string ClrNamespacePrefix = "http://schemas.datacontract.org/2004/07/";
        private static readonly Regex TypeHint = new Regex("(\"__type\"\\s*:\\s*\")((?:[^\"\\\\]|\\\\.)*)\"");

        private readonly Stream _input;
        private readonly Dictionary<string, string> _namespaceMappings = new Dictionary<string, string>();
        private readonly Func<string, string> _typeMapper;
        private MemoryStream _remapped;

        public NsRemappingJsonStream(Stream input, KeyValuePair<string, string>[] namespaceMappings, Func<string, string> typeMapper)
        {
            _input = input ?? throw new ArgumentNullException(nameof(input));
            foreach (var mapping in namespaceMappings ?? throw new ArgumentNullException(nameof(namespaceMappings)))
                _namespaceMappings.TryAdd(mapping.Key, mapping.Value);
            _typeMapper = typeMapper ?? (name => name);
        }

        private MemoryStream Remapped
        {
            get
            {
                if (_remapped == null)
                {
                    string json;
                    using (var reader = new StreamReader(_input, Encoding.UTF8, true, 1024, leaveOpen: true))
                        json = reader.ReadToEnd();
                    json = TypeHint.Replace(json, m => m.Groups[1].Value + RemapHint(m.Groups[2].Value) + "\"");
                    _remapped = new MemoryStream(new UTF8Encoding(false).GetBytes(json));
                }
                return _remapped;
            }
        }

        private string RemapHint(string hint)
        {
            var separator = hint.IndexOf(':');
            var name = _typeMapper(separator < 0 ? hint : hint.Substring(0, separator));
            if (separator < 0)
                return name;

            var ns = hint.Substring(separator + 1);
            if (ns.StartsWith("#", StringComparison.Ordinal))
                ns = ClrNamespacePrefix + ns.Substring(1);
            if (_namespaceMappings.TryGetValue(ns, out var mapped))
                ns = mapped;

            if (ns.Length == 0)
                return name;
            return ns.StartsWith(ClrNamespacePrefix, StringComparison.Ordinal)
                ? name + ":#" + ns.Substring(ClrNamespacePrefix.Length)
                : name + ":" + ns;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count) => Remapped.Read(buffer, offset, count);
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _remapped?.Dispose();
            base.Dispose(disposing);
        }
    }
}

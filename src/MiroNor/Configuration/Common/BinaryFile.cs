/*
 * Holds a file's name, MIME type and bytes, and converts them to and from a pipe-separated text of
 * name, MIME type and Base64 payload. Equals ignores case in the name and MIME type and compares
 * the bytes in order. ToString takes an already-encoded Base64 string. FromString splits the text
 * and decodes the payload.
 */
using System;
using System.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Configuration.Common.Resources;

namespace MiroNor.Configuration.Common
{
    [RefactorIdea(
            "Remove this. if still is need, try reuse vUI file service stuff "
        ), Obsolete]
    public class BinaryFile : IEquatable<BinaryFile>
    {
        public string Name { get; set; }
        public byte[] Bytes { get; set; }
        public string MimeType { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as BinaryFile);
        }

        public override int GetHashCode()
        {
            // Hashes the byte count rather than the content, and uses the same case-insensitive
            // comparer as Equals, so instances that Equals matches get the same hash.
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name)
                   ^ StringComparer.InvariantCultureIgnoreCase.GetHashCode(MimeType)
                   ^ Bytes.Length.GetHashCode();
        }

        public bool Equals(BinaryFile other)
        {
            if (other == null)
            {
                return false;
            }

            return string.Equals(Name, other.Name, StringComparison.InvariantCultureIgnoreCase)
                   && string.Equals(MimeType, other.MimeType, StringComparison.InvariantCultureIgnoreCase)
                   && Bytes.SequenceEqual(other.Bytes);
        }

        private static readonly string BinaryStringTemplate = "{0}|{1}|{2}";

        public static BinaryFile FromString(string stringRepresentation)
        {
            // Empty segments are dropped before the count check, so "a||b" yields two elements and
            // throws. A '|' inside the name gives more than three elements and also throws.
            var elements = stringRepresentation.Split(new[] {"|"}, StringSplitOptions.RemoveEmptyEntries);
            if (elements.Length != 3)
            {
                throw new InvalidOperationException(MiroNor.Configuration.Common.Resources.Strings
                    .Error_InvalidBinaryStringFormat);
            }

            return new BinaryFile
            {
                Name = elements[0],
                MimeType = elements[1],
                Bytes = Convert.FromBase64String(elements[2])
            };
        }

        public static string ToString(string name, string mimeType, string base64)
        {
            return string.Format(BinaryStringTemplate, name, mimeType, base64);
        }
    }
}

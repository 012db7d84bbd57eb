/*
 * Turns WCF message bodies, streams and byte arrays into typed objects as JSON (Json.NET over
 * UTF-8 text) or XML (DataContractSerializer). The Try methods wrap byte-array deserialization and
 * turn any exception into a false return with a null result. For XML, TryDeserializeMessageBase
 * reads only the id, type and timestamp elements with an XmlReader instead of deserializing the
 * whole document.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net.WebSocket
{
    public static partial class MessageExtensions
    {
        public static T FromMessage<T>([NotNull] this Message message, WebMessageFormat type)
        {
            switch (type)
            {
                case WebMessageFormat.Json:
                    // The whole body is read as a byte array and decoded as UTF-8 before Json.NET
                    // parses it.
                    return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(message.GetBody<byte[]>()));
                case WebMessageFormat.Xml:
                    var contentBytes = message.GetBody<byte[]>();
                    using (var memoryStream = new MemoryStream(contentBytes))
                    {
                        var serializer = new DataContractSerializer(typeof(T));
                        return (T)serializer.ReadObject(memoryStream);
                    }
                default:
                    // Any format other than Json or Xml is rejected.
                    throw new NotSupportedException();
            }
        }

        public static T FromMessage<T>([NotNull] this Stream message, WebMessageFormat type)
        {
            switch (type)
            {
                case WebMessageFormat.Json:
                    // Disposing the StreamReader also disposes the caller's stream, while the XML
                    // branch leaves it open.
                    using (StreamReader sr = new StreamReader(message, Encoding.UTF8))
                    {
                        return JsonConvert.DeserializeObject<T>(sr.ReadToEnd());
                    }
                case WebMessageFormat.Xml:
                    {
                        var serializer = new DataContractSerializer(typeof(T));
                        return (T)serializer.ReadObject(message);
                    }
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Every exception is swallowed, so a false return carries no reason and result is null.
        /// </summary>
        public static bool TryDeserializeWithContent<T>(this byte[] data, WebMessageFormat format, out Message<T> result)
        {
            try
            {
                result = data.DeserializeMessageWithContent<T>(format);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        public static bool TryDeserializeMessage<TMessage>(this byte[] data, WebMessageFormat format, out TMessage result)
            where TMessage : class, IMessage
        {
            try
            {
                result = data.DeserializeMessage<TMessage>(format);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        public static bool TryDeserializeMessageBase(this byte[] data, WebMessageFormat format, out MessageBase result)
        {
            try
            {
                // JSON input is handled as a whole MessageBase; only XML takes the element scan
                // below.
                if (format == WebMessageFormat.Json)
                {
                    result = data.DeserializeMessage<MessageBase>(WebMessageFormat.Json);
                    return true;
                }

                // With DTD processing prohibited, a document that declares a DTD throws, and the
                // catch turns that into false.
                var reader = XmlReader.Create(new XmlTextReader(new MemoryStream(data)) { DtdProcessing = DtdProcessing.Prohibit }, new XmlReaderSettings());

                Guid? messageId = null;
                DateTime? timestamp = null;
                string messageTypeName = null;

                // Two Read calls leave the reader on the document's second node; with no XML
                // declaration or leading whitespace, that is the root element's first child.
                reader.Read();
                reader.Read();
                while (reader.NodeType != XmlNodeType.None)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            // Guid.Parse throws on a malformed id, and the catch turns that into
                            // false; ReadElementContentAs calls move past the element themselves.
                            case "id":
                                messageId = Guid.Parse(reader.ReadElementContentAsString());
                                break;
                            case "type":
                                messageTypeName = reader.ReadElementContentAsString();
                                break;
                            case "timestamp":
                                timestamp = reader.ReadElementContentAsDateTime();
                                break;
                            default:
                                // Unknown elements are skipped along with their whole subtree.
                                reader.Skip();
                                break;
                        }
                    }
                    else
                        reader.Skip();

                    // Returns as soon as all three values are found, in any order; elements after
                    // that point are never read.
                    if (messageId.HasValue && timestamp.HasValue && messageTypeName != null)
                    {
                        result = new MessageBase(messageId.Value, messageTypeName, timestamp.Value);
                        return true;
                    }
                }

                // Reaching the end of input without all three values yields false.
                result = null;
                return false;
            }
            catch
            {
                result = null;
                return false;
            }
        }
    }
}

/*
 * Converts messages to and from bytes in JSON or XML. JSON goes through Newtonsoft.Json as UTF-8
 * text, which honours the DataContract and DataMember names, and XML goes through
 * DataContractSerializer. Any other format value throws ArgumentOutOfRangeException.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel.Web;
using System.Text;
using Newtonsoft.Json;

namespace MiroNor.Common.Net.WebSocket
{
  public static partial class MessageExtensions
  {
    public static byte[] Serialize(this IMessage message, WebMessageFormat format)
    {
      switch (format)
      {
        case WebMessageFormat.Json:
          return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
        case WebMessageFormat.Xml:
          // Uses the runtime type, not IMessage, so derived members such as Content are written.
          var serializer = new DataContractSerializer(message.GetType());
          using (var stream = new MemoryStream())
          {
            serializer.WriteObject(stream, message);
            return stream.ToArray();
          }
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Reads a full Message&lt;T&gt; envelope; use Deserialize for a bare content payload.
    /// </summary>
    public static Message<T> DeserializeMessageWithContent<T>(this byte[] data, WebMessageFormat format)
    {
      switch (format)
      {
        case WebMessageFormat.Json: // JSON
          return JsonConvert.DeserializeObject<Message<T>>(Encoding.UTF8.GetString(data, 0, data.Length));
        case WebMessageFormat.Xml: // XML
          using (var stream = new MemoryStream(data))
          {
            var serializer = new DataContractSerializer(typeof(Message<T>));
            return (Message<T>)serializer.ReadObject(stream);
          }
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// TMessage must match the concrete envelope that was sent, since the serializer is built for
    /// TMessage and not for the data's own type.
    /// </summary>
    public static TMessage DeserializeMessage<TMessage>(this byte[] data, WebMessageFormat format) where TMessage : IMessage
    {
      switch (format)
      {
        case WebMessageFormat.Json:
          return JsonConvert.DeserializeObject<TMessage>(Encoding.UTF8.GetString(data, 0, data.Length));
        case WebMessageFormat.Xml:
          using (var stream = new MemoryStream(data))
          {
            var serializer = new DataContractSerializer(typeof(TMessage));
            return (TMessage)serializer.ReadObject(stream);
          }
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Decodes the bytes directly as TContent without any message envelope.
    /// </summary>
    public static TContent Deserialize<TContent>(this byte[] data, WebMessageFormat format)
    {
      switch (format)
      {
        case WebMessageFormat.Json:
          return JsonConvert.DeserializeObject<TContent>(Encoding.UTF8.GetString(data, 0, data.Length));
        case WebMessageFormat.Xml:
          using (var stream = new MemoryStream(data))
          {
            var serializer = new DataContractSerializer(typeof (TContent));
            return (TContent) serializer.ReadObject(stream);
          }
        default:
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}

/*
 * Wraps typed content in a message whose Type is typeof(T).Name: the short name without namespace,
 * so Message<string> gets "String" and a generic content type gets a name such as "List`1".
 */
using System;
using System.Runtime.Serialization;

namespace MiroNor.Common.Net.WebSocket
{
  [DataContract(Namespace = "")]
  public sealed class Message<T> : MessageBase, IMessage<T>
  {
#pragma warning disable 618
    [Obsolete("This constructor is required for (de)serialization and shouldn't be used from code", true)]
    public Message()
    {
    }
#pragma warning restore 618

    /// <summary>
    /// Each message gets a new Id; the caller supplies the timestamp.
    /// </summary>
    public Message(DateTime timestamp, T content) : base(Guid.NewGuid(), typeof (T).Name, timestamp)
    {
      Content = content;
    }

    [DataMember(Name = "content", IsRequired = true)]
    public T Content { get; set; }
  }
}

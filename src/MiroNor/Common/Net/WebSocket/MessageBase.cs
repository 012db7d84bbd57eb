/*
 * Shared envelope of Id, Timestamp and Type for WebSocket messages. The empty DataContract
 * namespace keeps XML elements unqualified, and the DataMember names set the wire names in both
 * formats.
 */
using System;
using System.Runtime.Serialization;

namespace MiroNor.Common.Net.WebSocket
{
  [DataContract(Namespace = "")]
  public class MessageBase : IMessage
  {
    [Obsolete("This constructor is required for (de)serialization and shouldn't be used from code", true)]
    public MessageBase()
    {
    }
    
    /// <summary>
    /// Stamps the current UTC time for types that do not supply a timestamp, such as
    /// ConnectionInfo.
    /// </summary>
    protected MessageBase(Guid id, string type)
    {
      Id = id;
      Timestamp = DateTime.UtcNow;
      Type = type;
    }

    protected internal MessageBase(Guid id, string type, DateTime timestamp)
    {
      Id = id;
      Timestamp = timestamp;
      Type = type;
    }

    [DataMember(Name = "id", IsRequired = true)]
    public Guid Id { get; set; }

    [DataMember(Name = "timestamp")]
    public DateTime Timestamp { get; set; }

    [DataMember(Name = "type")]
    public string Type { get; set; }
  }
}

/*
 * Message carrying a session identifier and session state. The parameterless constructor gives it
 * a fresh Id, and its timestamp is the current UTC time.
 */
using System;
using System.Runtime.Serialization;

namespace MiroNor.Common.Net.WebSocket
{
  [DataContract(Namespace = "")]
  public class ConnectionInfo : MessageBase
  {
    public ConnectionInfo() : this(Guid.NewGuid())
    {
    }

    public ConnectionInfo(Guid id) : base(id, nameof(ConnectionInfo))
    {
    }

    [DataMember(Name = "sessionId", IsRequired = true)]
    public Guid SessionId { get; set; }

    [DataMember(Name = "sessionState")]
    public SessionState SessionState { get; set; }
  }
}

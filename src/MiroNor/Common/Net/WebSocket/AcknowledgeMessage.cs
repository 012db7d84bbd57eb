/*
 * Acknowledgement sent back for a received message, carrying that message's Id instead of a new
 * one. The parameterless constructor exists only for serializers: marking it Obsolete with error
 * set to true turns use from code into a compile error.
 */
using System;
using System.Runtime.Serialization;
using MiroNor.Common.Timing;

namespace MiroNor.Common.Net.WebSocket
{
  [DataContract(Namespace = "")]
  public class AcknowledgeMessage : MessageBase
  {
    [Obsolete("This constructor is required for (de)serialization and shouldn't be used from code", true)]
    public AcknowledgeMessage() 
    {
    }

    private AcknowledgeMessage(Guid id, DateTime timestamp) : base(id, nameof(AcknowledgeMessage), timestamp)
    {
    }

    /// <summary>
    /// Timestamp comes from the injected clock, and Type is the fixed string "AcknowledgeMessage".
    /// </summary>
    public static AcknowledgeMessage For(IMessage message, IClock clock)
    {
      return new AcknowledgeMessage(message.Id, clock.UtcNow);
    }
  }
}

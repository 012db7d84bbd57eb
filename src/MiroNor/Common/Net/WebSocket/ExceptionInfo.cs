/*
 * Message reporting an error text and an HTTP status code to the peer. Each instance gets a new Id
 * and the current UTC time on construction.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace MiroNor.Common.Net.WebSocket
{
  [DataContract(Namespace = "")]
  public class ExceptionInfo : MessageBase
  {
    public ExceptionInfo() : base(Guid.NewGuid(), nameof(ExceptionInfo), DateTime.UtcNow)
    {
    }
    
    [DataMember(Name = "errorMessage", IsRequired = true)]
    public string ErrorMessage { get;set; }

    [DataMember(Name = "statusCode", IsRequired = true)]
    public HttpStatusCode StatusCode { get; set; }
  }
}

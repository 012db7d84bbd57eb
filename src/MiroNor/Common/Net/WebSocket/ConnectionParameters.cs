/*
 * Reads the message format and session id for a connection, first from request headers and then
 * from the "type" and "session" query arguments. Format defaults to Xml, and only a found session
 * id makes the parameters valid.
 */
using System;
using System.Collections.Specialized;
using System.ServiceModel.Web;
using MiroNor.Common.Net.Http;

namespace MiroNor.Common.Net.WebSocket
{
  internal sealed class ConnectionParameters : IConnectionParameters, IWebSocketConnectionParameters
  {
    private Guid? _sessionId;
    private WebMessageFormat? _messageFormat;

    /// <summary>
    /// Guid.Empty is only a fallback; callers should check AreValid first.
    /// </summary>
    public Guid SessionId => _sessionId ?? Guid.Empty;
    public WebMessageFormat MessageFormat => _messageFormat ?? WebMessageFormat.Xml;

    public bool AreValid()
    {
      return _sessionId.HasValue;
    }

    public static IConnectionParameters ParseFrom(NameValueCollection headers, NameValueCollection queryArgs)
    {
      var parameters = new ConnectionParameters();

      var messageFormat = Http.Headers.MessageFormat.TryGet(headers);
      if (messageFormat.HasValue)
      {
        parameters._messageFormat = messageFormat.Value;
      }
      else
      {
        // A missing "type" argument gives null, which fails Enum.TryParse and the null-conditional
        // checks, leaving the Xml default.
        var messageFormatValue = queryArgs["type"];

        WebMessageFormat parsed;
        // Exact names match case-insensitively ("json" gives Json); otherwise a substring is
        // enough, so "application/json" also gives Json, and json is checked before xml.
        if (Enum.TryParse(messageFormatValue, true, out parsed))
        {
          parameters._messageFormat = parsed;
        }
        else if (messageFormatValue?.IndexOf("json", StringComparison.InvariantCultureIgnoreCase) >= 0)
          parameters._messageFormat = WebMessageFormat.Json;
        else if (messageFormatValue?.IndexOf("xml", StringComparison.InvariantCultureIgnoreCase) >= 0)
          parameters._messageFormat = WebMessageFormat.Xml;
      }

      var sessionId = Http.Headers.SessionId.TryGet(headers);
      if (sessionId.HasValue)
      {
        parameters._sessionId = sessionId.Value;
      }
      else
      {
        Guid parsedValue;
        // Only a well-formed Guid is taken; anything else leaves the session unset and AreValid
        // false.
        if (Guid.TryParse(queryArgs["session"], out parsedValue))
          parameters._sessionId = parsedValue;
      }

      return parameters;
    }
  }
}

/*
 * Builds IMessageInfo objects that turn a message plus its parameters into text. For gives a
 * generic formatter that prints the message type and id followed by every parameter. Null stands
 * for an unknown message that cannot be formatted.
 */
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Extensions;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Log
{
  public static class MessageInfo
  {
    public static readonly IMessageInfo Null = new NullMessageInfo();

    public static IMessageInfo For(Message message)
    {
      return new DefaultMessageInfo(message);
    }

    private sealed class NullMessageInfo : IMessageInfo
    {
      public string Template => "Unknown";

      public IEnumerable<string> ExpectedParameters
      {
        get
        {
          yield break;
        }
      }

      public bool IsFormattable(IDictionary<string, object> parameters)
      {
        return false;
      }

      public string Format(IDictionary<string, object> parameters)
      {
        return "";
      }
    }

    private sealed class DefaultMessageInfo : IMessageInfo
    {
      private readonly string _format;

      public DefaultMessageInfo(Message message)
      {
        // Worked example: a message whose Type prints as Error with Id 100 yields "Error (100)".
        _format = message.Type + " (" + message.Id + ")";
      }

      public string Template => "Default";

      public IEnumerable<string> ExpectedParameters
      {
        get
        {
          yield break;
        }
      }

      public bool IsFormattable(IDictionary<string, object> parameters)
      {
        return true;
      }

      public string Format(IDictionary<string, object> parameters)
      {
        // Null or empty parameters leave just the header; otherwise one parameter gives "Error
        // (100) { operation: load }". Pairs come in dictionary enumeration order.
        if (parameters == null || parameters.Count == 0)
        {
          return _format;
        }

        IEnumerable<string> kvps =
            parameters.Select(param => param.Key + ": " + param.Value);

        return _format + " { " + string.Join(", ", kvps) + " }";
      }
    }
  }
}

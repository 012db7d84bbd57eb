/*
 * Separates a message's identity and kind from its text. The template side lists expected
 * parameters, and it can check and format a parameter dictionary.
 */
using System.Collections.Generic;

namespace MiroNor.Common.Log
{
   public interface IMessage
   {
      int Id { get; }

      MessageType Type { get; }
   }

   public interface IMessageInfo
   {
      string Template { get; }

      IEnumerable<string> ExpectedParameters { get; }

      bool IsFormattable(IDictionary<string, object> parameters);

      string Format(IDictionary<string, object> parameters);
   }
}
